/*
 * Re-encodes a JPEG at quality 90 by running cjpeg.exe with the assembly's folder as working
 * directory, writing to the given output path and blocking until the process exits.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ImageUploadApp
{
    public class JpegTranWrapper 
    {
        string _cwd;

        public JpegTranWrapper() 
        {
            _cwd = Path.GetDirectoryName(GetType().Assembly.Location);
        }

        public void Optimize(string fileIn, string fileOut)
        {
            // Placeholder {0} is the input and {1} the output, so the output path follows
            // -outfile; both are quoted so paths with spaces stay whole.
            string args = string.Format(CultureInfo.CurrentCulture, "-quality 90 -outfile \"{1}\" \"{0}\"", fileIn, fileOut);
            string fileName = "cjpeg.exe";

            var psi = new ProcessStartInfo()
            {
                Arguments = args,
                FileName = fileName,
                WorkingDirectory = _cwd,
                WindowStyle = ProcessWindowStyle.Maximized,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var p = Process.Start(psi);
            p.WaitForExit();
        }
    }
}

// Stand-in for the Autoupdater.NET.Official package, which the NuGet registry reachable here does not serve.
// A small working replacement: the update file's <item> gives <version> and <url>; a newer version is downloaded
// into the temp folder without asking, started, and the program shuts down.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        Normal,
        ForcedDownload
    }

    public static class AutoUpdater
    {
        public static bool RunUpdateAsAdmin { get; set; }

        // Kept as set; this replacement always downloads without asking, as ForcedDownload and Mandatory do.
        public static bool Mandatory { get; set; }

        public static Mode UpdateMode { get; set; }

        public static void Start(string url)
        {
            // In the background so that the window opens at once.
            Task.Run(async () =>
            {
                try
                {
                    using var http = new HttpClient();
                    XElement item = XDocument.Parse(await http.GetStringAsync(url)).Root.DescendantsAndSelf("item").First();
                    var version = new Version(item.Element("version").Value.Trim());
                    if (version <= Assembly.GetEntryAssembly().GetName().Version)
                    {
                        return;
                    }

                    var download = new Uri(item.Element("url").Value.Trim());
                    string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(download.LocalPath));
                    File.WriteAllBytes(file, await http.GetByteArrayAsync(download));
                    Process.Start(new ProcessStartInfo(file)
                    {
                        UseShellExecute = true,
                        Verb = RunUpdateAsAdmin ? "runas" : ""
                    });
                    Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
                }
                catch (Exception)
                {
                    // No update file to be had (no network, say): the program goes on as before.
                }
            });
        }
    }
}

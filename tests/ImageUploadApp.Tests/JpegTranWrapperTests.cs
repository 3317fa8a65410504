/*
 * Runs JpegTranWrapper.Optimize on a bundled quality-100 JPEG and checks that the output is a JPEG
 * smaller than its input.
 */
using System.IO;
using Xunit;

namespace ImageUploadApp.Tests
{
    public class JpegTranWrapperTests
    {
        [Fact]
        public void OptimizeWritesSmallerJpegAtOutputPath()
        {
            string input = Path.Combine(System.AppContext.BaseDirectory, "quality100.jpg");
            string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jpg");

            try
            {
                new JpegTranWrapper().Optimize(input, output);

                byte[] written = File.ReadAllBytes(output);
                // Every JPEG begins with the start-of-image marker FF D8.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, written[..2]);
                Assert.True(written.Length < new FileInfo(input).Length);
            }
            finally
            {
                // Runs even when an assertion fails, so no temp file is left behind.
                File.Delete(output);
            }
        }
    }
}

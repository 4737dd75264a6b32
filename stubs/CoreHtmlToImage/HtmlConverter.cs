// Replacement for CoreHtmlToImage (not served): runs Debian's wkhtmltoimage.
using System;
using System.Diagnostics;
using System.IO;

namespace CoreHtmlToImage
{
    public enum ImageFormat
    {
        Jpg,
        Png
    }

    public class HtmlConverter
    {
        public byte[] FromHtmlString(string html, int width = 1024, ImageFormat format = ImageFormat.Jpg, int quality = 100)
        {
            string dir = Path.Combine(Path.GetTempPath(), "htmltoimage-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string input = Path.Combine(dir, "page.html");
                string output = Path.Combine(dir, format == ImageFormat.Png ? "page.png" : "page.jpg");
                File.WriteAllText(input, html);
                var start = new ProcessStartInfo("wkhtmltoimage") { RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (var arg in new[] { "--quiet", "--encoding", "utf-8", "--quality", quality.ToString() })
                    start.ArgumentList.Add(arg);
                if (width > 0)
                {
                    start.ArgumentList.Add("--width");
                    start.ArgumentList.Add(width.ToString());
                    start.ArgumentList.Add("--disable-smart-width");
                }
                start.ArgumentList.Add(input);
                start.ArgumentList.Add(output);
                using var process = Process.Start(start);
                process.StandardOutput.ReadToEndAsync();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (!File.Exists(output))
                    throw new InvalidOperationException("wkhtmltoimage failed: " + error);
                return File.ReadAllBytes(output);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

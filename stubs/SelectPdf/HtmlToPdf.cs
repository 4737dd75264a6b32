// Replacement for SelectPdf (not served): runs Debian's wkhtmltopdf.
using System;
using System.Diagnostics;
using System.IO;

namespace SelectPdf
{
    public enum PdfPageSize
    {
        A3,
        A4,
        A5,
        Letter,
        Legal,
        Ledger,
        Tabloid,
        Executive
    }

    public enum PdfPageOrientation
    {
        Portrait,
        Landscape
    }

    public class HtmlToPdfOptions
    {
        public PdfPageSize PdfPageSize { get; set; } = PdfPageSize.A4;
        public PdfPageOrientation PdfPageOrientation { get; set; } = PdfPageOrientation.Portrait;
        public int WebPageWidth { get; set; } = 1024;
        public int WebPageHeight { get; set; }
    }

    public class PdfDocument
    {
        private readonly byte[] data;

        internal PdfDocument(byte[] data)
        {
            this.data = data;
        }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, data);
        }
    }

    public class HtmlToPdf
    {
        public HtmlToPdfOptions Options { get; } = new HtmlToPdfOptions();

        public PdfDocument ConvertHtmlString(string html)
        {
            string dir = Path.Combine(Path.GetTempPath(), "htmltopdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string input = Path.Combine(dir, "page.html");
                string output = Path.Combine(dir, "page.pdf");
                File.WriteAllText(input, html);
                var start = new ProcessStartInfo("wkhtmltopdf") { RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (var arg in new[] { "--quiet", "--encoding", "utf-8", "--page-size", Options.PdfPageSize.ToString(), "--orientation", Options.PdfPageOrientation.ToString() })
                    start.ArgumentList.Add(arg);
                if (Options.WebPageWidth > 0)
                {
                    start.ArgumentList.Add("--viewport-size");
                    // A WebPageHeight of 0 gives a square viewport here, with the height set to
                    // the width, whereas SelectPdf treats 0 as telling it to detect the page
                    // height itself.
                    start.ArgumentList.Add(Options.WebPageWidth + "x" + (Options.WebPageHeight > 0 ? Options.WebPageHeight : Options.WebPageWidth));
                }
                start.ArgumentList.Add(input);
                start.ArgumentList.Add(output);
                using var process = Process.Start(start);
                process.StandardOutput.ReadToEndAsync();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (!File.Exists(output))
                    throw new InvalidOperationException("wkhtmltopdf failed: " + error);
                return new PdfDocument(File.ReadAllBytes(output));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

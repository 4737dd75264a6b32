/*
 * Builds ESC/POS byte streams from bitmaps and leaves delivery to subclasses through Send.
 * PrintImage and FullPaperCut append to a buffered job, which Print sends once per copy.
 * PrintLabel builds and sends a standalone stream at once. Images become 1-bit raster data in
 * bands of at most 1024 rows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace telviRo.melraViaPrinter
{
    public abstract class EscPosPrinter : IuServePrinter
    {
        private const int BandHeight = 1024;
        private static readonly byte[] Initialize = { 0x1B, 0x40 };
        private static readonly byte[] FeedAndCut = { 0x1D, 0x56, 0x41, 0x03 };

        private readonly MemoryStream job = new MemoryStream();
        private int copy = 1;

        public void SetCopy(int copy)
        {
            // Zero or negative counts become 1.
            this.copy = Math.Max(1, copy);
        }

        public void PrintImage(Bitmap image)
        {
            WriteRaster(job, image);
        }

        public void FullPaperCut()
        {
            job.Write(FeedAndCut);
        }

        public void Print()
        {
            using var data = new MemoryStream();
            // Each copy starts with the Initialize bytes followed by the whole buffered job.
            for (int i = 0; i < copy; i++)
            {
                data.Write(Initialize);
                job.WriteTo(data);
            }
            Send(data.ToArray());
            // The job is cleared only after Send returns, so the buffered job is kept if Send
            // throws.
            job.SetLength(0);
        }

        /// <summary>
        /// The buffered job is neither used nor cleared here, and copies below 1 still print once.
        /// </summary>
        public void PrintLabel(Bitmap image, short copies)
        {
            using var data = new MemoryStream();
            for (int i = 0; i < Math.Max((short)1, copies); i++)
            {
                data.Write(Initialize);
                WriteRaster(data, image);
                data.Write(FeedAndCut);
            }
            Send(data.ToArray());
        }

        protected abstract void Send(byte[] data);

        private static void WriteRaster(Stream output, Bitmap image)
        {
            // Each row is padded to whole bytes: width 576 gives 72 bytes, and width 100 gives 13
            // bytes with four unused bits.
            int width = image.Width, height = image.Height, rowBytes = (width + 7) / 8;
            var pixels = new int[width * height];
            // Locking as 32-bit ARGB gives one int per pixel whatever the bitmap's own format.
            // Rows are copied one at a time because Stride can include padding.
            var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
            }
            finally
            {
                image.UnlockBits(data);
            }
            // Tall images are split into bands, each with its own header: height 2500 gives bands
            // of 1024, 1024 and 452 rows.
            for (int top = 0; top < height; top += BandHeight)
            {
                int rows = Math.Min(BandHeight, height - top);
                // The header carries the row width in bytes and the band's row count, each written
                // as low byte then high byte.
                output.Write(new byte[] { 0x1D, 0x76, 0x30, 0x00, (byte)rowBytes, (byte)(rowBytes >> 8), (byte)rows, (byte)(rows >> 8) });
                var band = new byte[rowBytes * rows];
                for (int y = 0; y < rows; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int argb = pixels[(top + y) * width + x];
                        // Luminance is a weighted sum of red, green and blue, scaled back to the
                        // range 0 to 255.
                        int luminance = (((argb >> 16) & 0xFF) * 299 + ((argb >> 8) & 0xFF) * 587 + (argb & 0xFF) * 114) / 1000;
                        // The unsigned shift reads alpha as 0 to 255. A pixel prints only if it is
                        // at least half opaque and darker than 128, so transparent areas stay
                        // blank. The leftmost pixel takes the high bit: x 0 sets 0x80 in the first
                        // byte, and x 9 sets 0x40 in the second.
                        if ((argb >>> 24) >= 128 && luminance < 128)
                            band[y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                output.Write(band);
            }
        }
    }
}

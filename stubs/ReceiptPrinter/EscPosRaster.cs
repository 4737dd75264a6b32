// Test helper of the receipt printer stand-in: decodes the GS v 0 raster images of an ESC/POS job into one PNG.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace ReceiptPrinter
{
    public static class EscPosRaster
    {
        public static byte[] ToPng(byte[] job)
        {
            var bands = new List<(int RowBytes, int Rows, int Offset)>();
            for (int i = 0; i + 8 <= job.Length; i++)
            {
                if (job[i] != 0x1D || job[i + 1] != 0x76 || job[i + 2] != 0x30) continue;
                // The ESC/POS mode byte at i + 3, which selects double width or height, is not
                // read, so a scaled band is drawn unscaled, RowBytes × 8 dots wide.
                int rowBytes = job[i + 4] | job[i + 5] << 8, rows = job[i + 6] | job[i + 7] << 8;
                if (i + 8 + rowBytes * rows > job.Length) break;
                bands.Add((rowBytes, rows, i + 8));
                i += 7 + rowBytes * rows;
            }
            if (bands.Count == 0) return null;
            int width = 0, height = 0;
            foreach (var band in bands)
            {
                width = Math.Max(width, band.RowBytes * 8);
                height += band.Rows;
            }
            using var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Gray8, SKAlphaType.Opaque));
            var pixels = new byte[width * height];
            Array.Fill(pixels, (byte)0xFF);
            int top = 0;
            foreach (var band in bands)
            {
                for (int y = 0; y < band.Rows; y++)
                    for (int x = 0; x < band.RowBytes * 8; x++)
                        if ((job[band.Offset + y * band.RowBytes + x / 8] & (0x80 >> (x % 8))) != 0)
                            pixels[(top + y) * width + x] = 0;
                top += band.Rows;
            }
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }
    }
}

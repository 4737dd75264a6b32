/*
 * Image helpers: one crops near-white or transparent margins from an image, the other encodes an
 * image as PNG bytes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace telviRo.Repository.Common
{
    public static class ImageFix
    {
        /// <summary>
        /// 移除图片四周的白边
        /// </summary>
        public static Image RemoveWhiteEdge(Image image)
        {
            var bitmap = new Bitmap(image);
            // left and top start past the far edges and right and bottom at -1, so the first
            // content pixel sets all four bounds.
            int left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    // Pixels with alpha below 16, or with red, green and blue all above 240, count
                    // as margin and are skipped.
                    if (pixel.A < 16 || (pixel.R > 240 && pixel.G > 240 && pixel.B > 240))
                        continue;
                    if (x < left) left = x;
                    if (x > right) right = x;
                    if (y < top) top = y;
                    if (y > bottom) bottom = y;
                }
            }
            // right stays -1 only when every pixel is margin, and the full copy is then returned
            // uncropped.
            if (right < 0)
                return bitmap;
            // Bounds are inclusive, hence the +1: content at x 10..89 and y 5..44 gives an 80×40
            // rectangle at (10,5). The working copy is disposed after cloning, and the caller owns
            // the result.
            var result = bitmap.Clone(new Rectangle(left, top, right - left + 1, bottom - top + 1), bitmap.PixelFormat);
            bitmap.Dispose();
            return result;
        }

        /// <summary>
        /// 图片转换为PNG字节数组
        /// </summary>
        public static byte[] CopyImageToByteArray(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}

/*
 * Reshapes a base64 signature image in fixed stages. It decodes the image and copies its top-left
 * region, at full width and at most 500 rows, onto a white canvas of that width and 500 rows. It
 * then re-encodes the canvas through JPEG at quality 50, passes the result to ImageFix to trim
 * edges and produce bytes, and base64 encodes those bytes again. Each stage takes the previous
 * stage's Image and returns a new one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace telviRo.Repository.Common
{
    public static class SignatureCutter
    {
        /// <summary>
        /// 输入base64编码的图片，裁剪为原宽度、高度500的图片，压缩后移除白边，
        /// 返回base64编码的图片
        /// </summary>
        /// <param name="signature"></param>
        /// <returns></returns>
        public static string Cut(string signature)
        {
            string base64Image = String.Empty;
            // Convert throws FormatException on text that is not base64, and Image.FromStream
            // throws ArgumentException on bytes that are not a readable image.
            byte[] imageBytes = Convert.FromBase64String(signature);
            using (MemoryStream ms = new MemoryStream(imageBytes))
            {
                Image image = Image.FromStream(ms);
                // Passing the source width keeps the width unchanged, so only the height changes:
                // an 800x1200 source keeps its top 500 rows, while an 800x300 source becomes
                // 800x500 with 200 white rows below.
                Image croppedImage = CropAndCenterImage(image, image.Width, 500);
                croppedImage = CompressImage(croppedImage, 50);
                Image tinCopy = ImageFix.RemoveWhiteEdge(croppedImage);
                // 将处理后的图片转换为byte[]
                byte[] image_bytes = ImageFix.CopyImageToByteArray(tinCopy);
                base64Image = Convert.ToBase64String(image_bytes);
            }
            return base64Image;
        }


        /// <summary>
        /// 从原图左上角裁剪出不超过指定宽度和高度的区域，并绘制到指定大小的图片上。
        /// </summary>
        /// <param name="image">原始图片对象。</param>
        /// <param name="width">目标宽度。</param>
        /// <param name="height">目标高度。</param>
        /// <returns>裁剪后的图片对象。</returns>
        public static System.Drawing.Image CropAndCenterImage(System.Drawing.Image image, int width, int height)
        {
            // 创建一个新的Bitmap实例，用于存放处理后的图片
            Bitmap bitmap = new Bitmap(width, height);

            // 获取Bitmap的Graphics对象，用于绘制图片
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            // 设置图片的绘制位置和大小
            int x = 0;
            int y = 0;
            int sourceWidth = image.Width;
            int sourceHeight = image.Height;

            // 如果原始图片的宽度大于目标宽度，则按宽度进行裁剪
            if (image.Width > width)
            {
                sourceWidth = width;
            }

            // 如果原始图片的高度大于目标高度，则按高度进行裁剪
            if (image.Height > height)
            {
                sourceHeight = height;
            }

            // 计算裁剪区域
            Rectangle cropRectangle = new Rectangle(x, y, sourceWidth, sourceHeight);

            // 绘制白色矩形背景
            graphics.FillRectangle(Brushes.White, new Rectangle(0, 0, width, height));

            // 绘制裁剪后的图片    
            graphics.DrawImage(image, new Rectangle(0, 0, sourceWidth, sourceHeight), cropRectangle, GraphicsUnit.Pixel);

            // 释放Graphics对象
            graphics.Dispose();

            return bitmap;
        }
        
        
        /// <summary>
        /// 压缩图片到指定质量。
        /// </summary>
        /// <param name="image">要压缩的图片对象。</param>
        /// <param name="quality">压缩质量，取值范围为0-100。</param>
        /// <returns>压缩后的图片对象。</returns>
        public static Image CompressImage(Image image, long quality)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // 获取编码器信息
                ImageCodecInfo[] codecInfos = ImageCodecInfo.GetImageEncoders();
                // Yields null when no registered encoder has the JPEG format ID.
                ImageCodecInfo codecInfo = codecInfos.FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);

                // 设置编码参数
                EncoderParameters encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);

                // 保存图片到内存流
                image.Save(ms, codecInfo, encoderParams);

                // 返回压缩后的图片对象
                using (Image streamImage = Image.FromStream(ms))
                {
                    // An image loaded by FromStream needs its stream kept open; copying it into a
                    // new Bitmap lets both ms and streamImage be disposed at the end of these
                    // blocks while the copy stays usable.
                    return new Bitmap(streamImage);
                }
            }
        }

    }
}

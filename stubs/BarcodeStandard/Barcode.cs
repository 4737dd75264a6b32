// Replacement for BarcodeStandard (BarcodeLib 3, not served): bars from ZXing.Net, drawn with SkiaSharp.
using System;
using SkiaSharp;
using ZXing.OneD;

namespace BarcodeStandard
{
    public enum Type
    {
        Code128
    }

    public class Barcode
    {
        public bool IncludeLabel { get; set; }
        public SKFont LabelFont { get; set; } = new SKFont(SKTypeface.Default, 20);
        public SKColor ForeColor { get; set; } = SKColors.Black;
        public SKColor BackColor { get; set; } = SKColors.White;

        public SKImage Encode(Type type, string data, SKColor foreColor, SKColor backColor, int width, int height)
        {
            // The type argument is ignored and Code 128 is always drawn; BarcodeLib encodes in
            // whichever symbology the type names.
            bool[] modules = new Code128Writer().encode(data);
            float labelHeight = IncludeLabel ? LabelFont.Spacing : 0;
            float barHeight = Math.Max(1, height - labelHeight);
            float moduleWidth = (float)width / modules.Length;
            using var surface = SKSurface.Create(new SKImageInfo(width, height));
            var canvas = surface.Canvas;
            canvas.Clear(backColor);
            using var paint = new SKPaint { Color = foreColor, IsAntialias = false };
            for (int i = 0; i < modules.Length; i++)
            {
                if (modules[i]) canvas.DrawRect(i * moduleWidth, 0, moduleWidth, barHeight, paint);
            }
            if (IncludeLabel)
            {
                paint.IsAntialias = true;
                canvas.DrawText(data, width / 2f, height - LabelFont.Metrics.Descent, SKTextAlign.Center, LabelFont, paint);
            }
            return surface.Snapshot();
        }
    }
}

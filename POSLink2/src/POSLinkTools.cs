/*
 * Converts signature text made of '^'-separated "x,y" points and closed by a "~" field into image
 * bytes. For example, "10,20^11,21^~" gives two points, one fewer than the field count. A
 * non-numeric coordinate makes int.Parse throw.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace POSLink2
{
    [ComVisible(true)]
    [Guid("CFE585A3-0050-4A4C-AD7A-9A48A04D7BD1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public static class POSLinkTools
    {
        public static byte[] ConvertSigToBmp(string signatureData)
        {
            string[] field = signatureData.Split('^');
            Point[] points = new Point[field.Length - 1];

            for (int i = 0; i < field.Length; i++)
            {
                if (field[i] == "~")
                    break;

                string[] data = field[i].Split(',');
                points[i].X = int.Parse(data[0]);
                points[i].Y = int.Parse(data[1]);
            }

            Bitmap bitmap = new Bitmap(points);
            return bitmap.DrawBmp();
        }
    }
}

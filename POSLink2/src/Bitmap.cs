/*
 * Renders a sequence of points as a 1-bit-per-pixel BMP image and returns the whole file as a byte
 * array. The constructor measures the bounding box of the points, shifts them in place so the box
 * starts 5 pixels in from each edge, and sizes the header fields. DrawBmp then joins neighbouring
 * points with straight lines in a 0/1 grid, flips the grid vertically into _data and writes
 * header, palette and packed rows. A point of (0, 65535) is a pen-up marker: it is left out of the
 * size and breaks the line between its neighbours. Only the array reference is stored, so the
 * shift is written into the caller's array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace POSLink2
{
    /// <summary>
    /// Header values are kept as fields so MakeFileHead and MakeData can write them in BMP order;
    /// the 14-byte file header and the 40-byte info header add up to the 54 used in the
    /// constructor.
    /// </summary>
    internal class Bitmap
    {
        #region Header Define
        /// <summary>
        /// Two-byte signature, written first by MakeFileHead as ASCII.
        /// </summary>
        private string _fileid = "BM";
        private int _fileLen;
        private int _reservedChar;
        /// <summary>
        /// Pixel data starts 62 bytes in: 54 header bytes plus two 4-byte palette entries.
        /// </summary>
        private int _offset = 62;
        /// <summary>
        /// Size of the info header that follows the 14-byte file header, counted from this field
        /// onward.
        /// </summary>
        private int _infoHeadLen = 40;
        private int _widthPixel;
        private int _heighPixel;
        private int _faceNum = 1;
        /// <summary>
        /// Bits per pixel; with 1, each byte of pixel data holds eight pixels and the two-entry
        /// palette covers every value.
        /// </summary>
        private int _pixelDigits = 1;
        /// <summary>
        /// Zero means the rows are stored uncompressed.
        /// </summary>
        private int _compressionType;
        private int _bitmapDataSize;
        /// <summary>
        /// Pixels per metre, as the BMP info header defines this field.
        /// </summary>
        private int _horizontalResolution = 3779;
        private int _verticalResolution = 3779;
        /// <summary>
        /// A colours-used value of zero tells readers to use the full 2-entry palette that 1 bit
        /// per pixel implies.
        /// </summary>
        private int _colorCount;
        private int _importentColorCount;
        /// <summary>
        /// Index 0 is white and index 1 is black, so a pixel set to 1 by DrawLine shows black;
        /// ConvertHex writes each entry low byte first, giving blue, green, red and a zero byte.
        /// </summary>
        int[] _palette = new int[] { 0xffffff, 0x0000000 };
        /// <summary>
        /// Pixel rows in file order, bottom row first, each padded to TheRealLength(width) entries;
        /// filled by DrawBmp and packed by CalBmpData.
        /// </summary>
        int[][] _data;
        #endregion
        private Point[] _points;

        public Bitmap(Point[] points)
        {
            _points = points;
            // Must run before the size fields are computed, because it sets _widthPixel and
            // _heighPixel.
            CalculateBmpSize();
            // Example: width 45 pads to 64 bits, which is 8 bytes per row; with height 20 that is
            // 160 bytes, plus 2 for the zero bytes MakeData appends after the pixels.
            _bitmapDataSize = TheRealLength(_widthPixel) * _heighPixel / 8 + 2;
            _data = new int[_heighPixel][];
            // 54 header bytes plus pixel data plus 4 bytes per palette entry; with two entries
            // this equals _offset + _bitmapDataSize.
            _fileLen = 54 + _bitmapDataSize + _palette.Length * 4;
        }

        #region Public Method
        /// <summary>
        /// Draws the strokes into a top-down grid, copies the grid bottom-up into _data, then
        /// appends the header bytes and the pixel bytes.
        /// </summary>
        public byte[] DrawBmp()
        {
            int[] data = new int[_heighPixel * _widthPixel];
            // Finds the first point that is not a pen-up marker; if every point is a marker, start
            // stays 0 and the drawing loop draws nothing.
            int start = 0;
            for (int i = 0; i < _points.Length; i++)
            {
                if (_points[i].X != 0 || _points[i].Y != 65535)
                {
                    start = i;
                    break;
                }
            }
            // Each pair of neighbouring real points gets a segment; a marker on either side skips
            // the pair, so markers split the path into separate strokes and a lone point between
            // two markers is never drawn.
            for (int index = start; index < _points.Length - 1; index++)
            {
                if (_points[index].X != 0 || _points[index].Y != 65535)
                {
                    if (_points[index + 1].X != 0 || _points[index + 1].Y != 65535)
                    {
                        DrawLine(_points[index].X, _points[index].Y, _points[index + 1].X, _points[index + 1].Y,
                            ref data, _widthPixel, _heighPixel);
                    }
                }
            }

            // Rows use the padded width so CalBmpData can read whole bytes; entries past
            // _widthPixel stay 0 and come out white.
            for (int i = 0; i < _heighPixel; i++)
            {
                _data[i] = new int[TheRealLength(_widthPixel)];
            }
            for (int i = 0; i < _heighPixel; i++)
            {
                for (int j = 0; j < _widthPixel; j++)
                {
                    // Row i of the file takes grid row height-1-i, because a BMP with a positive
                    // height stores the bottom row first while DrawLine indexes rows top-down.
                    _data[i][j] = data[(_heighPixel - i - 1) * _widthPixel + j];
                }
            }
            // MakeFileHead stops partway through the info header and MakeData continues it, so the
            // two must be appended in this order.
            List<byte> bmp = new List<byte>();
            bmp.AddRange(MakeFileHead());
            bmp.AddRange(MakeData());
            return bmp.ToArray();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Writes the 14-byte file header, then the first 14 bytes of the info header: its size,
        /// width, height and plane count.
        /// </summary>
        private byte[] MakeFileHead()
        {
            List<byte> bmpFileHead = new List<byte>();
            bmpFileHead.AddRange(Encoding.ASCII.GetBytes(_fileid));
            bmpFileHead.AddRange(ConvertHex(_fileLen, 4));
            // One 4-byte write covers both 2-byte reserved fields of the file header.
            bmpFileHead.AddRange(ConvertHex(_reservedChar, 4));
            bmpFileHead.AddRange(ConvertHex(_offset, 4));
            bmpFileHead.AddRange(ConvertHex(_infoHeadLen, 4));
            bmpFileHead.AddRange(ConvertHex(_widthPixel, 4));
            bmpFileHead.AddRange(ConvertHex(_heighPixel, 4));
            bmpFileHead.AddRange(ConvertHex(_faceNum, 2));
            return bmpFileHead.ToArray();
        }

        /// <summary>
        /// Continues the info header where MakeFileHead stopped; bit count, compression, image
        /// size, resolutions and colour counts make up its remaining 26 bytes, followed by the
        /// palette and the pixels.
        /// </summary>
        private byte[] MakeData()
        {
            List<byte> bmp = new List<byte>();
            bmp.AddRange(ConvertHex(_pixelDigits, 2));
            bmp.AddRange(ConvertHex(_compressionType, 4));
            bmp.AddRange(ConvertHex(_bitmapDataSize, 4));
            bmp.AddRange(ConvertHex(_horizontalResolution, 4));
            bmp.AddRange(ConvertHex(_verticalResolution, 4));
            bmp.AddRange(ConvertHex(_colorCount, 4));
            bmp.AddRange(ConvertHex(_importentColorCount, 4));
            for (int i = 0; i < _palette.Length; i++)
            {
                bmp.AddRange(ConvertHex(_palette[i], 4));
            }
            // Pixel bytes, then two zero bytes that the +2 in _bitmapDataSize accounts for.
            bmp.AddRange(CalBmpData());
            bmp.AddRange(ConvertHex(0, 2));
            return bmp.ToArray();
        }

        /// <summary>
        /// Packs each padded row of 0/1 values into bytes, with the leftmost pixel in the high bit.
        /// Example: a group 1,0,0,0,0,0,0,1 gives 128 + 1 = 129.
        /// </summary>
        private byte[] CalBmpData()
        {
            byte[] data = new byte[_heighPixel * TheRealLength(_widthPixel) / 8];
            int index = 0;
            for (int row = 0; row < _heighPixel; row++)
            {
                // Steps eight pixels at a time across the padded width, a multiple of 32, so each
                // row fills a whole number of 4-byte words as BMP rows must.
                for (int bigEndin = 0; bigEndin < TheRealLength(_widthPixel); bigEndin = bigEndin + 8)
                {
                    int sum = 0;
                    for (int col = 0; col < 8; col++)
                    {
                        if (_data[row][bigEndin + col] == 1)
                        {
                            sum += (int)Math.Pow(2, 7 - col);
                        }
                    }
                    data[index++] = (byte)sum;
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the lowest digit bytes of vel, least significant first, as BMP stores integers.
        /// Example: 62 with digit 4 gives 3E 00 00 00; bytes above digit are dropped.
        /// </summary>
        private byte[] ConvertHex(int vel, int digit)
        {
            int temp = vel;
            byte[] data = new byte[digit];
            for (int i = 0; i < digit; i++)
            {
                data[i] = (byte)((temp >> 8 * i) & 0xff);
            }
            return data;
        }
        #endregion

        #region Calculate BMP Param
        /// <summary>
        /// Finds the bounding box of real points, then shifts the points and sets the image size
        /// with a 5-pixel margin on each side. Example: X from 100 to 140 gives width 140 - 100 +
        /// 10 = 50, and shifted X runs from 5 to 45.
        /// </summary>
        private void CalculateBmpSize()
        {
            int first = 0;
            while (first < _points.Length - 1 && _points[first].X == 0 && _points[first].Y == 65535) first++;
            // The skip loop stops at the last index, so if every point is a marker the box is
            // taken from that marker's coordinates; an empty array fails here with an index error.
            int minX = _points[first].X;
            int maxX = _points[first].X;
            int minY = _points[first].Y;
            int maxY = _points[first].Y;
            for (int i = first + 1; i < _points.Length; i++)
            {
                if (_points[i].X != 0 || _points[i].Y != 65535)
                {
                    if (_points[i].X < minX) minX = _points[i].X;
                    if (_points[i].X > maxX) maxX = _points[i].X;
                    if (_points[i].Y < minY) minY = _points[i].Y;
                    if (_points[i].Y > maxY) maxY = _points[i].Y;
                }
            }
            // Runs after the scan, since the shift needs the final minimums.
            CalculatePointsPosition(minX, minY);
            _widthPixel = Math.Abs(maxX - minX + 10);
            _heighPixel = Math.Abs(maxY - minY + 10);
        }

        /// <summary>
        /// Moves each real point so the minimums land at 5, while markers stay unchanged so DrawBmp
        /// still recognises them. Point is a struct, and assigning through the array index changes
        /// the stored element itself.
        /// </summary>
        private void CalculatePointsPosition(int minX, int minY)
        {
            for (int i = 0; i < _points.Length; i++)
            {
                if (_points[i].X != 0 || _points[i].Y != 65535)
                {
                    _points[i].X = _points[i].X - minX + 5;
                    _points[i].Y = _points[i].Y - minY + 5;
                }
            }
        }

        /// <summary>
        /// Rounds a pixel count up to a multiple of 32 for row padding. Example: 45 becomes 64; a
        /// count that is already a multiple of 32 still gains a full 32, so 64 becomes 96.
        /// </summary>
        private int TheRealLength(int length)
        {
            int wid = length % 32;
            length = length + 32 - wid;
            return length;
        }
        #endregion

        #region DrawLine
        /// <summary>
        /// Sets the pixels of the segment between two points to 1 in a row-major, top-down grid of
        /// the given width and height. It steps one pixel at a time along the axis with the larger
        /// change, so the line has no gaps. The return value is always 0.
        /// </summary>
        private int DrawLine(int point1X, int point1Y, int point2X, int point2Y,
            ref int[] bmp_data, int width, int height)
        {
            // Handle empty points
            if (point1X == 0 && point1Y == 0)
            {
                bmp_data[width * (height - point2Y) + point2X] = 1;
                return 0;
            }

            int x_start, y_start, x_stop, y_stop;
            int i, drawX, drawY;

            int deltax = point1X - point2X;
            if (deltax < 0) deltax *= -1;
            int deltay = point1Y - point2Y;
            if (deltay < 0) deltay *= -1;
            // Mostly horizontal segment: one pixel per x step.
            if (deltax >= deltay)
            {
                if (deltax == 0 && deltay == 0)
                {
                    bmp_data[(height - point2Y) * width + point2X] = 1;
                    return 0;
                }
                // The endpoints are ordered so the loop walks x upward.
                if (point1X > point2X)
                {
                    x_start = point2X;
                    y_start = point2Y;
                    x_stop = point1X;
                    y_stop = point1Y;
                }
                else
                {
                    x_start = point1X;
                    y_start = point1Y;
                    x_stop = point2X;
                    y_stop = point2Y;
                }

                for (i = 0; i <= deltax; i++)
                {
                    // y is interpolated and truncated toward zero. Example: from (5,5) to (9,7)
                    // deltax is 4, and i = 0 to 4 gives y values 5, 5, 6, 6, 7.
                    drawY = (int)((double)(y_stop - y_start) * i / deltax + y_start);
                    drawX = x_start + i;
                    // Pixels outside the grid are skipped instead of spilling into a neighbouring
                    // row.
                    if (drawX < width && drawY < height && drawX >= 0 && drawY >= 0)
                    {
                        if (drawY - drawY < 0.5)
                        {
                            bmp_data[width * drawY + drawX] = 1;
                        }
                        else
                        {
                            bmp_data[width * (drawY + 1) + drawX] = 1;
                        }
                    }
                }
            }
            else
            {
                // Mostly vertical segment: the endpoints are ordered so y increases and x is
                // interpolated per row; deltay is non-zero here because it exceeds deltax.
                if (point1Y > point2Y)
                {
                    x_start = point2X;
                    y_start = point2Y;
                    x_stop = point1X;
                    y_stop = point1Y;
                }
                else
                {
                    x_start = point1X;
                    y_start = point1Y;
                    x_stop = point2X;
                    y_stop = point2Y;
                }

                for (i = 0; i <= deltay; i++)
                {
                    drawX = (int)((double)(x_stop - x_start) * i / deltay + x_start);
                    drawY = y_start + i;

                    if (drawX < width && drawY < height && drawX >= 0 && drawY >= 0)
                    {
                        if (drawX - drawX < 0.5)
                        {
                            bmp_data[width * drawY + drawX] = 1;
                        }
                        else
                        {
                            bmp_data[width * drawY + drawX + 1] = 1;
                        }
                    }
                }
            }

            return 0;
        }

        #endregion
    }
}

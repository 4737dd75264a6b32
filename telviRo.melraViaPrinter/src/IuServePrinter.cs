/*
 * The printing operations shared by the network and USB printers: copies, images, labels, cuts and
 * sending.
 */
using System.Drawing;

namespace telviRo.melraViaPrinter
{
    public interface IuServePrinter
    {
        void SetCopy(int copy);
        void PrintImage(Bitmap image);
        void PrintLabel(Bitmap image, short copies);
        void FullPaperCut();
        void Print();
    }
}

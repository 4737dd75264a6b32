/*
 * Writes ESC/POS jobs to a printer device path, taken from the printer's name or given directly.
 */
using System.IO;
using telviRo.Entity;

namespace telviRo.melraViaPrinter.UsbPrinter
{
    public class UsbPrinter : EscPosPrinter
    {
        private readonly string devicePath;

        public UsbPrinter(DevicePrinters printer) : this(printer.PrinterName)
        {
        }

        public UsbPrinter(string devicePath)
        {
            this.devicePath = devicePath;
        }

        protected override void Send(byte[] data)
        {
            // Each job opens the path, writes at its end and closes it; Append also creates the
            // path if it is absent.
            using var device = new FileStream(devicePath, FileMode.Append, FileAccess.Write);
            device.Write(data, 0, data.Length);
        }
    }
}

namespace telviRo.Model
{
    public class DevicePrinterMiscModel
    {
        /// <summary>
        /// Null until assigned; callers must check it before reading the barcode sizes.
        /// </summary>
        public BarcodeSetting Barcode { get; set; }
    }

    /// <summary>
    /// Width and Height are ints with no range check, so 0 or negative values pass through
    /// unchanged. FontFamily may be null.
    /// </summary>
    public class BarcodeSetting
    {
        /// <summary>
        /// Zebra Printer Barcode Print Size
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Zebra Printer Barcode Print Size
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Print Receipt Barcode Font Size
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>
        /// Print Receipt Barcode Font Family
        /// </summary>
        public string FontFamily { get; set; }
    }
}

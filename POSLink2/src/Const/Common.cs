/*
 * STX and FS as bytes, plus the "1.62" version string.
 */
namespace POSLink2.Const
{
    internal static class Common
    {
        internal const byte STX = 0x02;
        internal const byte FS = 0x1C;
        internal const string SPIVERSION_1_62 = "1.62";
    }
}

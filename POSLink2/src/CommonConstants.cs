/*
 * Framing characters for terminal messages in char, string and byte forms. STX and ETX are the
 * start and end of text, FS, RS and US are separator characters, and LATIN1 names the ISO-8859-1
 * encoding.
 */
namespace POSLink2
{
    static partial class Common
    {
        internal const char STX = (char)0x02;
        internal const char ETX = (char)0x03;
        internal const string FS = "\u001C";
        internal const string RS = "\u001E";
        internal const string US = "\u001F";
        internal const char FSChar = (char)0x1C;
        internal const byte ByteSTX = 0x02;
        internal const char DeviceSEP = (char)0x1F;
        internal const string LATIN1 = "ISO-8859-1";
        internal const int BOOL_YES = 1;

        internal static class Constants
        {
            internal static class ACharacterConst
            {
                internal const byte CONST_STX = 0x02;
                internal const byte CONST_ETX = 0x03;
            }
        }
    }
}

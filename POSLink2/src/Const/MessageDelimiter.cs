/*
 * Byte values of the FS and US separator characters.
 */
namespace POSLink2.Const
{
    internal enum MessageDelimiter : byte
    {
        FS = 0x1C,
        US = 0x1F
    }
}

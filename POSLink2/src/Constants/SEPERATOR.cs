/*
 * Byte values of the GS, RS and US separator characters.
 */
namespace POSLink2.Constants
{
    internal enum SEPERATOR : byte
    {
        GS = 0x1D,
        RS = 0x1E,
        US = 0x1F
    }
}

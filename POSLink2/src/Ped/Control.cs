/*
 * Byte values for STX, ETX and the FS, GS and US separators.
 */
namespace POSLink2.Ped
{
    internal enum Control : byte
    {
        STX = 0x02,
        ETX = 0x03,
        FS = 0x1C,
        GS = 0x1D,
        US = 0x1F
    }
}

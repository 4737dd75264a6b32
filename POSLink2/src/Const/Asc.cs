/*
 * Control and punctuation bytes; Amp is '&' and Equal is '='.
 */
namespace POSLink2.Const
{
    internal enum Asc : byte
    {
        Stx = 0x02,
        Etx = 0x03,
        Fs = 0x1C,
        Us = 0x1F,
        Amp = 0x26,
        Equal = 0x3D
    }
}

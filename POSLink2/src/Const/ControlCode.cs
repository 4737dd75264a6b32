/*
 * STX and ETX control bytes as a byte-backed enum.
 */
namespace POSLink2.Const
{
    internal enum ControlCode : byte
    {
        STX = 0x02,
        ETX = 0x03
    }
}

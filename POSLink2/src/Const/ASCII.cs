/*
 * Byte values of the STX, ETX, ACK and NAK control characters.
 */
namespace POSLink2.Const
{
    internal enum ASCII : byte
    {
        STX = 0x02,
        ETX = 0x03,
        ACK = 0x06,
        NAK = 0x15
    }
}

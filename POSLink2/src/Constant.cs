/*
 * Shared constants: the Ok result code, STX, ETX and US as chars, three short codes kept as
 * strings, and the "1.62" version string.
 */
namespace POSLink2
{
    internal static class Constant
    {
        internal const ExecutionResult.Code ERROR_OK = ExecutionResult.Code.Ok;
        internal const char STX = (char)0x02;
        internal const char ETX = (char)0x03;
        internal const char US = (char)0x1F;
        internal const string R06 = "R06";
        internal const string R08 = "R08";
        internal const string R12 = "R12";
        internal const string VERSION_NUMBER_162 = "1.62";
    }
}

/*
 * Shared text: when set, the next presented card is written instead of read.
 */
namespace NFCReader
{
    public class NFC
    {
        public static string NfcData { get; set; }
    }
}

/*
 * Builds the request that sends a TLV type and EMV TLV data to the terminal, and serializes it
 * into a framed byte array. Pack writes STX, two fixed text values and the two fields, each after
 * Common.FS, followed by ETX. The text without STX is UTF-8 encoded and an LRC is computed over
 * it. The bytes are then wrapped with STX in front and the LRC at the end.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("9EBFC6A4-BCE0-481D-B254-5180BC327C8A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SetEmvTlvDataReq: Request
    {
        #region fields

        private string _tlvType;
        private string _emvTlvData;

        #endregion

        #region public methods

        public SetEmvTlvDataReq()
        {
            // Both fields start empty, so the getters return empty strings before any value is
            // set.
            _tlvType = "";
            _emvTlvData = "";
        }

        #endregion

        #region properties

        public string TlvType
        {
            get { return _tlvType; }
            set { _tlvType = value; }
        }

        public string EmvTlvData
        {
            get { return _emvTlvData; }
            set { _emvTlvData = value; }
        }
                
        #endregion

        #region private methods

        internal byte[] Pack()
        {
            string dataBufferString = "";

            dataBufferString += Common.STX;
            dataBufferString += "A48";

            dataBufferString += Common.FS;
            dataBufferString += "1.62";

            dataBufferString += Common.FS;
            dataBufferString += _tlvType;

            dataBufferString += Common.FS;
            dataBufferString += _emvTlvData;

            dataBufferString += Common.ETX;

            //
            // Calculate LRC & Return byte array Request
            //
            var byteBuffer = Encoding.GetEncoding("utf-8").GetBytes(dataBufferString.Substring(1, dataBufferString.Length - 1));
            // The LRC covers the encoded bytes from the command text through ETX, excluding STX.
            byte lrc = Common.CreateLrc(byteBuffer);

            // Two extra slots hold STX and the LRC; a 20-byte body gives a 22-byte array.
            var retArray = new byte[byteBuffer.Length + 2];

            retArray[0] = Convert.ToByte(Common.STX);
            Array.Copy(byteBuffer, 0, retArray, 1, byteBuffer.Length);
            retArray[byteBuffer.Length + 1] = lrc;

            return retArray;

        }

        #endregion
    }
}

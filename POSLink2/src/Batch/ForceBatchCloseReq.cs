using System;
using System.Text;
using System.Runtime.InteropServices;

namespace POSLink2.Batch
{
    /// <summary>
    /// Request B02, sent as the transaction code, the SPI version and a time stamp.
    /// </summary>
    [ComVisible(true)]
    [Guid("A4B5D1B9-B3A0-4F4C-AE9C-CB677C9E02D2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ForceBatchCloseReq : Request
    {
        private string _timeStamp;

        #region Properties
        /// <summary>
        /// The total number of records and amount sent in the reply prior to host.
        ///Used to verify host and terminal are in sync.This is only checked if
        /// 8E is in POS Operations field. Must contain a valid data if validation
        /// is required, or empty if time-stamp validation is bypassed.
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        #endregion

        /// <summary>
        /// Initial the ForceBatchCloseReq parameter
        /// </summary>
        public ForceBatchCloseReq()
        {
            // An empty stamp still emits its field separator, so the packet ends FS, ETX.
            _timeStamp = "";
        }
        /// <summary>
        /// Building the data compression method
        /// </summary>
        /// <returns>Byte data after compression</returns>
        internal byte[] Pack()
        {
            //Fields of Force BatchClose request
            string strSepSend = "";
            strSepSend += Convert.ToChar(Const.Common.STX); //Packet start
            strSepSend += "B02"; //Transaction code
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix field separator
            strSepSend += Const.Common.SPIVERSION_1_62; //Spi version
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _timeStamp;
            strSepSend += Convert.ToChar(Common.ETX);
            // The first character (STX) is dropped before encoding, so the LRC below covers every
            // byte from B02 through ETX.
            byte[] reqData = Encoding.GetEncoding("utf-8").GetBytes(strSepSend.Substring(1, strSepSend.Length - 1));

            byte lrc = Common.CreateLrc(reqData);
            // Layout is STX, the encoded body ending in ETX, then one LRC byte, so the packet is
            // the body plus two bytes.
            byte[] packet = new byte[reqData.Length + 2];
            packet[0] = Const.Common.STX;
            Array.Copy(reqData, 0, packet, 1, reqData.Length);
            packet[reqData.Length + 1] = lrc;
            return packet;
        }
    }
}

using System;
using System.Text;
using System.Runtime.InteropServices;

namespace POSLink2.Batch
{
    /// <summary>
    /// Request B10, sent as the transaction code, the SPI version and the SAF indicator.
    /// </summary>
    [ComVisible(true)]
    [Guid("585BDED8-91C4-400F-B312-754D5AE878B2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeleteSafFileReq : Request
    {
        private string _safIndicator;

        #region Properties
        /// <summary>
        /// A Boolean value indicating whether the POS should append file to the
        /// .IKC (Saf) file
        /// </summary>
        public string SafIndicator
        {
            get { return _safIndicator; }
            set { _safIndicator = value; }
        }
        #endregion

        /// <summary>
        /// Initial the DeleteSafFileReq parameter
        /// </summary>
        public DeleteSafFileReq()
        {
            _safIndicator = "";
        }
        /// <summary>
        /// Building the data compression method
        /// </summary>
        /// <returns>Byte data after compression</returns>
        internal byte[] Pack()
        {
            //Fields of Delete Saf file request
            string strSepSend = "";
            strSepSend += Convert.ToChar(Const.Common.STX); //Packet start
            strSepSend += "B10"; //Transaction code
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix field separator
            strSepSend += Const.Common.SPIVERSION_1_62; //Spi version
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            // An empty indicator still leaves its slot after the separator, so the packet ends FS,
            // ETX.
            strSepSend += _safIndicator;
            strSepSend += Convert.ToChar(Common.ETX);
            // The first character (STX) is dropped before encoding, so the LRC below covers every
            // byte from B10 through ETX.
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

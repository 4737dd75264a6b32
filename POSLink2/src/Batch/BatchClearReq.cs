using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
namespace POSLink2.Batch
{
    [ComVisible(true)]
    [Guid("88D12398-B556-4922-A52E-85197AACEAA1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BatchClearReq : Request
    {
        /// <summary>
        /// Null until EdcType is set; null then adds nothing to the packet, leaving the field
        /// empty.
        /// </summary>
        private string _edcType;

        #region Properties
        /// <summary>
        /// If transaction not match with selected Edc Type, reject the transaction
        /// </summary>
        public EdcType EdcType
        {
            // Kept as its wire string and parsed back on every get.
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }
        #endregion

        /// <summary>
        /// Initial the BatchClearReq parameter
        /// </summary>
        public BatchClearReq()
        {
        }
        /// <summary>
        /// Building the data compression method
        /// </summary>
        /// <returns>Byte data after compression</returns>
        internal byte[] Pack()
        {
            //Fields of Batch Clear request
            string strSepSend = "";
            // Field order is fixed: STX, "B04", FS, version, FS, EDC type, ETX.
            strSepSend += Convert.ToChar(Const.Common.STX); //Packet start
            strSepSend += "B04"; //Transaction code
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix field separator
            strSepSend += Const.Common.SPIVERSION_1_62; //Spi version
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _edcType;
            strSepSend += Convert.ToChar(Common.ETX);
            // The leading STX is cut off before encoding so the LRC leaves it out; it is put back
            // as the first byte below.
            byte[] reqData = Encoding.GetEncoding("utf-8").GetBytes(strSepSend.Substring(1, strSepSend.Length - 1));

            byte lrc = Common.CreateLrc(reqData);
            // Two bytes more than the data, STX in front and LRC at the end: 10 data bytes give a
            // 12-byte packet.
            byte[] packet = new byte[reqData.Length + 2];
            packet[0] = Const.Common.STX;
            Array.Copy(reqData, 0, packet, 1, reqData.Length);
            packet[reqData.Length + 1] = lrc;
            return packet;
        }
    }
}

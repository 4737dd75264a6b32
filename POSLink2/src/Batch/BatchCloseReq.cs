using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Batch
{
    [ComVisible(true)]
    [Guid("A7CBE261-C385-40EE-A43F-D960AA667280")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BatchCloseReq : Request
    {
        /// <summary>
        /// Defaults to empty; the field is still framed by separators when empty.
        /// </summary>
        private string _timeStamp;
        /// <summary>
        /// Setting this to null leaves the additional-info field empty.
        /// </summary>
        private Util.MultiMerchant _multiMerchant;

        #region Properties
        /// <summary>
        /// The total number of records and amount sent in the reply prior to host
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        /// <summary>
        /// Multi Merchant
        /// </summary>
        public Util.MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }
        #endregion

        /// <summary>
        /// Initial the BatchCloseReq parameter
        /// </summary>
        public BatchCloseReq()
        {
            _timeStamp = "";
            MultiMerchant = new Util.MultiMerchant();
        }
        /// <summary>
        /// Building the data compression method
        /// </summary>
        /// <returns>Byte data after compression</returns>
        internal byte[] Pack()
        {
            //Fields of BatchClose request
            string strSepSend = "";
            strSepSend += Convert.ToChar(Const.Common.STX); //Packet start
            // Fields are positional: code, version, timestamp, additional info, each after an FS;
            // reordering changes which field a value lands in.
            strSepSend += "B00"; //Transaction code
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix field separator
            strSepSend += Const.Common.SPIVERSION_1_62; //Spi version
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _timeStamp;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += MakeAdditionalInfo();
            strSepSend += Convert.ToChar(Common.ETX);
            // STX is stripped before encoding and restored as the first byte, so the LRC covers
            // the data through ETX only.
            byte[] reqData = Encoding.GetEncoding("utf-8").GetBytes(strSepSend.Substring(1, strSepSend.Length - 1));

            byte lrc = Common.CreateLrc(reqData);
            // Packet = STX + data + LRC, so it is two bytes longer than reqData.
            byte[] packet = new byte[reqData.Length + 2];
            packet[0] = Const.Common.STX;
            Array.Copy(reqData, 0, packet, 1, reqData.Length);
            packet[reqData.Length + 1] = lrc;
            return packet;
        }

        private String MakeAdditionalInfo()
        {
            String additionalInfoList = "";
            if (_multiMerchant != null)
            {
                additionalInfoList += _multiMerchant.MakeMultiMerchant();
                // A US follows the multi-merchant block; the result goes with US as the separator
                // to RemoveUslessSeparator.
                additionalInfoList += Convert.ToChar(Common.US);
            }
            String separatorRemove = "";
            separatorRemove += Convert.ToChar(Common.US);
            return Common.RemoveUslessSeparator(additionalInfoList, separatorRemove);
        }
    }
}

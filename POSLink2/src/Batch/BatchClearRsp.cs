using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
namespace POSLink2.Batch
{
    /// <summary>
    /// COM clients bind through this Guid and the AutoDual member order, so both must stay
    /// unchanged.
    /// </summary>
    [ComVisible(true)]
    [Guid("1360725E-2E98-4E85-AA06-A432839D43AE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BatchClearRsp : Response
    {
        private Util.TorRsp _torInformation;

        #region Properties
        /// <summary>
        /// TOR information
        /// </summary>
        public Util.TorRsp TorInformation
        {
            get { return _torInformation; }
            set { _torInformation = value; }
        }
        #endregion
        /// <summary>
        /// Initial the BatchClearRsp parameter
        /// </summary>
        public BatchClearRsp()
        {
            _torInformation = new Util.TorRsp();
        }


        /// <summary>
        /// Building the data decompression method
        /// </summary>
        /// <param name="buffer">Response packets to be interpreted</param>
        /// <returns>Returns true if parsing succeeds, or false</returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps every byte to exactly one char, so the char offsets below are byte
            // offsets.
            string strSepRec = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Below five chars the three-char header and two-char tail cannot both be removed, and
            // Substring would throw on a negative length.
            if (strSepRec.Length < 5)
            {
                return false;
            }
            //Remove the packet header and packet tail
            strSepRec = strSepRec.Substring(3, strSepRec.Length - 5);
            string[] strArray;
            strArray = Common.FillStringArray(strSepRec.Split(Convert.ToChar(Common.FS)));
            //Read all fields of the packet in turn
            _responseCode = strArray[2];
            _responseMessage = strArray[3];
            // UnPack fills the existing holder, so TorInformation must not be set to null
            // beforehand.
            _torInformation.UnPack(strArray[5]);
            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using POSLink2.Const;


namespace POSLink2.Manage
{
    /// <summary>
    /// ReprintReq: Reprint(A58) request implementation.
    /// </summary>
    /// 

    [ComVisible(true)]
    [Guid("4C7122D6-9606-4A4E-B13B-7263A4D2A697")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ReprintReq : global::POSLink2.Request
    {

        /// <summary>
        /// PrintLastReceipt - Required field with default value
        /// </summary>
        private String _printLastReceipt;
        public String PrintLastReceipt
        {
            get { return _printLastReceipt; }
            set { _printLastReceipt = value; }
        }

        /// <summary>
        /// EdcType - Required field with default value
        /// </summary>
        private String _edcType;
        public EdcType EdcType
        {
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        /// <summary>
        /// OrigRefNum - Required field with default value
        /// </summary>
        private String _origRefNum;
        public String OrigRefNum
        {
            get { return _origRefNum; }
            set { _origRefNum = value; }
        }

        /// <summary>
        /// AuthCode - Required field with default value
        /// </summary>
        private String _authCode;
        public String AuthCode
        {
            get { return _authCode; }
            set { _authCode = value; }
        }
        
        /// <summary>
        /// EcrRefNum - Required field with default value
        /// </summary>
        private String _ecrRefNum;
        public String EcrRefNum
        {
            get { return _ecrRefNum; }
            set { _ecrRefNum = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReprintReq()
        {
            _printLastReceipt = "";
            _origRefNum = "";
            _authCode = "";
            _ecrRefNum = "";
        }

        internal Byte[] Pack()
        {
            String request = "";


            //STX = charcter 0x02
            request += "\x02";



            //[Command] DataType: dataStr
            //Value :A58
            request += "A58";

            // Field Separator FS = 0x1C
            request += "\x1C";

            //[Version] DataType: dataStr
            request += "1.62";

            //FS
            request += "\x1C";

            //PrintLastReceipt
            request += _printLastReceipt;

            //FS
            request += "\x1C";

            //EdcType
            request += _edcType;

            //FS
            request += "\x1C";

            //OrigRefNum
            request += _origRefNum;

            //FS
            request += "\x1C";

            //AuthCode
            request += _authCode;

            //FS
            request += "\x1C";

            //EcrRefNum
            request += _ecrRefNum;

            //ETX = character 0x03
            request += "\x03";


            byte[] dataBytes;
            byte lrc;
            byte[] msg;

            
            dataBytes = System.Text.Encoding.GetEncoding("utf-8").GetBytes(request.Substring(1, request.Length - 1));
            
            //ETX must be included.
            //STX must be excluded.
            lrc = Common.CreateLrc(dataBytes);

            //First index is for STX=0x02 
            msg = new Byte[dataBytes.Length + 2]; 

            msg[0] = 0x02;
            System.Array.Copy(dataBytes, 0, msg, 1, dataBytes.Length);

            //last index = LRC
            msg[dataBytes.Length + 1] = lrc;


            return msg;
        }
    }
}

using System;

namespace POSLink2.Manage
{
    /// <summary>
    /// GetSignatureReq: Get Signature(A08) request implementation.
    /// </summary>
    class GetSignatureReq : global::POSLink2.Request
    {
        /// <summary>
        /// Offset - Required field with default value
        /// </summary>
        private String _offset;
        internal String Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }
        /// <summary>
        /// RequestLength - Required field with default value
        /// </summary>
        private String _requestLength;
        internal String RequestLength
        {
            get { return _requestLength; }
            set { _requestLength = value; }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public GetSignatureReq()
        {
            // Manage.GetSignature builds this request without touching Offset or RequestLength, so
            // these defaults are what it sends. Both values are text and are written into the
            // frame unchanged.
            _offset = "0";
            _requestLength = "90000";
        }

        /// <summary>
        /// Frame: STX "A08" FS "1.62" FS offset FS length ETX LRC. With the defaults the LRC input
        /// is 17 bytes (3+1+4+1+1+1+5+1), so the result is 19 bytes.
        /// </summary>
        internal Byte[] Pack()
        {
            String request = "";


            //STX = charcter 0x02
            request += "\x02";



            //[Command] DataType: dataStr
            //Value :A08
            request += "A08";

            // Field Separator FS = 0x1C
            request += "\x1C";

            //[Version] DataType: dataStr
            request += "1.62";

            //FS
            request += "\x1C";

            //Offset
            request += _offset;

            //FS
            request += "\x1C";
            //Request length
            request += _requestLength;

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

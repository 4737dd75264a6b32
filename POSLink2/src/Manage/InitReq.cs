using System;

namespace POSLink2.Manage
{
    /// <summary>
    /// InitReq: Init(A00) request implementation.
    /// </summary>
    class InitReq : global::POSLink2.Request
    {
        internal InitReq()
        {
        }

        /// <summary>
        /// Frame: STX "A00" FS "1.62" ETX LRC. The LRC input is 9 bytes and the result is 11 bytes,
        /// the same layout as the A78 and I00 requests apart from the command code.
        /// </summary>
        internal Byte[] Pack()
        {
            String request = "";


            //STX = charcter 0x02
            request += "\x02";



            //[Command] DataType: dataStr
            //Value :A00
            request += "A00";

            // Field Separator FS = 0x1C
            request += "\x1C";

            //[Version] DataType: dataStr
            request += "1.62";
            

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

/*
 * Sends arbitrary text to the terminal under command code X00. PayloadReq base64-encodes the text
 * into a framed request, Payload.DoPayload queues or sends that frame through the shared Terminal,
 * and PayloadRsp decodes the base64 field of the reply back into text.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using POSLink2.Const;
using System.Text;

namespace POSLink2.Payload
{
    [ComVisible(true), Guid("86328A19-76DB-4F8B-B7A0-4F1B4C7F5E91")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PayloadReq : Request
    {
        //變數存放區
        private string _payload;

        //COM用建構子，請勿私自添加參數
        public PayloadReq()
        {
            _payload = "";
        }
        
        /// <summary>
        /// Uses the same STX/FS/ETX framing and LRC as the other requests. The payload is encoded
        /// as UTF-8 and passed through Common.EncryptBase64Data before it goes into its field.
        /// </summary>
        internal byte[] Pack()
        {
            string requestStr = "";
            requestStr += Common.STX;
            requestStr += "X00";
            requestStr += Common.FS;
            requestStr += "1.62";
            requestStr += Common.FS;

            requestStr += Common.EncryptBase64Data(System.Text.Encoding.UTF8.GetBytes(_payload));
            requestStr += Common.ETX;
            byte[] send_data = System.Text.Encoding.GetEncoding("utf-8").GetBytes(requestStr.Substring(1, (requestStr.Length - 1))); //STX不需LRC計算
            byte LRC = Common.CreateLrc(send_data);
            byte[] request_data = new byte[send_data.Length + 2];
            request_data[0] = 0x02;
            System.Array.Copy(send_data, 0, request_data, 1, send_data.Length);
            request_data[send_data.Length + 1] = LRC;
            return request_data;
        }
        
        //---------------Request物件屬性--------------------
        /// <summary>
        /// Description: 自定義負載
        /// Format：AN..4096 
        /// </summary>
        public string Payload
        {
            get { return _payload; }
            set { _payload = value; }
        }

    }
        
    [ComVisible(true), Guid("88E55A3F-69BA-40A1-AF26-A1A6075C3314")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PayloadRsp : Response 
    {
        //變數存放區
        private string _payload;

        //COM用建構子，請勿私自添加參數
        public PayloadRsp() {}

        //---------------Response物件屬性--------------------
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one character, so string indices equal byte
            // offsets.
            string strbuffer = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (strbuffer.Length < 5)
                return false;
            // Drops the first 3 and last 2 characters of the reply; for example, a 20-byte buffer
            // keeps offsets 3 to 17. The Length < 5 check keeps this length from going negative.
            strbuffer = strbuffer.Substring(3, strbuffer.Length - 5);
            string[] slidx_list = Common.FillStringArray(strbuffer.Split((char)0x1C));

            // After the split, index 2 is the response code, index 3 the message and index 4 the
            // base64 payload.
            _responseCode = slidx_list[2];
            _responseMessage = slidx_list[3];

            if (!string.IsNullOrEmpty(slidx_list[4]))
            {
                // The decoded bytes are mapped one to one into characters with ISO-8859-1, and an
                // empty field gives an empty payload.
                _payload = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(Common.DecodeBase64Data(slidx_list[4]));
            }
            else
            {
                _payload = "";
            }
            return true;
        }

        /// <summary>
        /// This response has no JSON form, so the method always reports false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
        
        /// <summary>
        /// Description: 自定義負載
        /// Format：AN..4096 
        /// </summary>
        public string Payload
        {
            set { _payload = value; }
            get { return _payload; }
        }
    }

    public class Payload
    {
        private Terminal _terminal;

        internal Payload(Terminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary>
        /// Same queue-or-send flow as the Manage commands: returns null in multi-command mode, and
        /// otherwise unpacks the first reply only on ErrorCode.Normal.
        /// </summary>
        public ExecutionResult DoPayload(PayloadReq request, out PayloadRsp response)
        {
            response = new PayloadRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                request_list.Add(request.Pack());
            }
            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
    }
}

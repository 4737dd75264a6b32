/*
 * Wraps key-related terminal commands. SessionKeyInjectionReq packs seven key fields under command
 * code A82, and SessionKeyInjectionRsp reads back only the response code and message. Ped exposes
 * that command plus MAC calculation, info and KSN increase calls. Every Ped method shares one
 * Terminal: it either appends the packed frame to the terminal's MultiCmdReqList and returns null,
 * or sends it with Communication.DoProcess and unpacks the first reply only when the result is
 * ErrorCode.Normal.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using POSLink2.Const;


namespace POSLink2.Ped
{
    [ComVisible(true), Guid("DF14FB5C-1488-447D-AC98-367AB234ACCA")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SessionKeyInjectionReq : Request
    {
        //變數存放區
        private string _sourceKeyType;
        private string _sourceKeyIndex;
        private string _destinationKeyType;
        private string _destinationKeyIndex;
        private string _destinationKeyValue;
        private string _checkMode;
        private string _checkBuffer;

        //COM用建構子，請勿私自添加參數
        public SessionKeyInjectionReq()
        {
            // All seven fields start empty, so the getters return empty strings and unset fields
            // pack as empty slots.
            _sourceKeyType = "";
            _sourceKeyIndex = "";
            _destinationKeyType = "";
            _destinationKeyIndex = "";
            _destinationKeyValue = "";
            _checkMode = "";
            _checkBuffer = "";
        }
        
        /// <summary>
        /// Field order on the wire is fixed: source type, source index, destination type,
        /// destination index, destination value, check mode and check buffer. Each pair is
        /// separated by FS even when a field is empty, so seven fields always give six separators.
        /// </summary>
        internal byte[] Pack()
        {
            
            string requestStr = "";
            requestStr += Common.STX; 
            requestStr += "A82";
            requestStr += Common.FS;
            requestStr += "1.62";
            requestStr += Common.FS;
            
            requestStr += _sourceKeyType;
            requestStr += Common.FS; 
            requestStr += _sourceKeyIndex;
            requestStr += Common.FS; 
            requestStr += _destinationKeyType;
            requestStr += Common.FS; 
            requestStr += _destinationKeyIndex;
            requestStr += Common.FS; 
            requestStr += _destinationKeyValue;
            requestStr += Common.FS; 
            requestStr += _checkMode;
            requestStr += Common.FS; 
            requestStr += _checkBuffer;
            requestStr += Common.ETX;
            // Key values are encoded as UTF-8, so the byte count can exceed the character count
            // for non-ASCII input. The LRC covers everything after STX, ETX included.
            byte[] send_data = System.Text.Encoding.GetEncoding("utf-8").GetBytes(requestStr.Substring(1, (requestStr.Length-1))); //STX不需LRC計算
            byte LRC = Common.CreateLrc(send_data);
            // The frame is 0x02, then the payload bytes, then the LRC, which makes it two bytes
            // longer than the payload.
            byte[] request_data = new byte[send_data.Length + 2];
            request_data[0] = 0x02;
            System.Array.Copy(send_data, 0, request_data, 1, send_data.Length);
            request_data[send_data.Length + 1] = LRC;
            return request_data;
        }
        
        //---------------Request物件屬性--------------------
        /// <summary>
        /// Description: 金鑰類型，但取值範圍會根據SourceKeyType不同而有所差別。
        /// Format：F3400SourceKeyType=1 時,對應0; 存放主金鑰; 範圍值： 0000-0099。
        /// F3400SourceKeyType=01 時 對應 0; 存放公鑰; 範圍值： 0000。
        /// F3400SourceKeyType=02 時 對應 0; 存放會話金鑰; 範圍值： 0000。
        /// F3400SourceKeyType=03 時 , 對應0; 存放字元鍵金鑰; 範圍值: 0000-0099或255.
        /// F3400SourceKeyType=04 時 , 對應 0; 存放DUKPT Base Derivation Key (BDK); 範圍值:0000-0009.
        /// </summary>
        public string SourceKeyType
        {
            set { _sourceKeyType = value; }
            get { return _sourceKeyType; }
        }

        /// <summary>
        /// Description: 來源金鑰索引值，只有當SourceKeyType=02 時才有作用。來源金鑰索引值(明文)–存放明文金鑰，進行SIN低置換的KeyType。
        /// Format：  
        /// </summary>
        public string SourceKeyIndex
        {
            set { _sourceKeyIndex = value; }
            get { return _sourceKeyIndex; }
        }

        /// <summary>
        /// Description: 金鑰類型: 目的金鑰之機碼類型。 
        /// Format：01、02、03、04
        /// </summary>
        public string DestinationKeyType
        {
            set { _destinationKeyType = value; }
            get { return _destinationKeyType; }
        }

        /// <summary>
        /// Description: 標識機碼類型的內碼索引值。
        /// Format：範圍[0000-9999]
        /// </summary>
        public string DestinationKeyIndex
        {
            set { _destinationKeyIndex = value; }
            get { return _destinationKeyIndex; }
        }

        /// <summary>
        /// Description: 目標金鑰(加密)另存放在來源金鑰區(明文)中的公鑰或會話Key。
        /// Format：
        /// DestinationKeyType = 01時 對應 0; 存放公鑰.
        /// DestinationKeyType =  02時 對應 0; 存放會話金鑰.
        /// DestinationKeyType = 03時 , 對應0; 存放 TMK,範圍:向量性.
        /// DestinationKeyType = 04時 , 對應0; 存放 DUPBT初始化針對;範圍:向量性.
        /// </summary>
        public string DestinationKeyValue
        {
            set { _destinationKeyValue = value; }
            get { return _destinationKeyValue; }
        }

        /// <summary>
        /// Description: 校驗方式
        /// Format：不使用此欄位，建議存放空字串。
        /// </summary>
        public string CheckMode
        {
            set { _checkMode = value; }
            get { return _checkMode; }
        }

        /// <summary>
        /// 校驗值存放區
        /// Format：
        /// 不使用此欄位，建議存放空字串。
        /// </summary>
        public string CheckBuffer
        {
            set { _checkBuffer = value; }
            get { return _checkBuffer; }
        }

    }
        
    [ComVisible(true), Guid("EED49B24-22C5-4399-A217-08BA4C296056")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SessionKeyInjectionRsp : Response 
    {
        //COM用建構子，請勿私自添加參數
        public SessionKeyInjectionRsp() {}

        /// <summary>
        /// Returns false for replies shorter than 5 characters. Otherwise it decodes the bytes one
        /// per character, strips 3 leading and 2 trailing characters, and splits on 0x1C.
        /// </summary>
        internal bool UnPack(byte[] buffer)
        {
            string strbuffer = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (strbuffer.Length < 5)
                return false;
            // For example, a 12-byte reply keeps characters 3 through 9 for splitting.
            strbuffer = strbuffer.Substring(3, strbuffer.Length - 5);
            string[] slidx_list = Common.FillStringArray(strbuffer.Split((char)0x1C));
            // Only indices 2 and 3 are read, and any further fields in the reply are ignored.
            _responseCode = slidx_list[2];
            _responseMessage = slidx_list[3];
            return true;
        }

        /// <summary>
        /// No JSON decoding exists for this response, so the method always returns false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }

    public class Ped
    {
        /// <summary>
        /// The shared terminal whose multi-command flag, queue and Communication object every
        /// method below uses.
        /// </summary>
        private Terminal _terminal;

        internal Ped(Terminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary>
        /// Returns null when IsMultiCmd is 1 and leaves the out response empty, so callers must
        /// check for null before reading the error code.
        /// </summary>
        public ExecutionResult SessionKeyInjection(SessionKeyInjectionReq request, out SessionKeyInjectionRsp response)
        {
            response = new SessionKeyInjectionRsp();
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
            // Only response_list[0] is read, since a single frame was sent.
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }

        /// <summary>
        /// Same flow for MAC calculation. UnPack's boolean return is not examined here; only the
        /// ExecutionResult is returned.
        /// </summary>
        public ExecutionResult MacCalculation(MacCalculationReq request, out MacCalculationRsp response)
        {
            response = new MacCalculationRsp();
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

        /// <summary>
        /// Same queue-or-send flow, carrying a GetPedInfoReq built by the caller.
        /// </summary>
        public ExecutionResult GetPedInfo(GetPedInfoReq request, out GetPedInfoRsp response)
        {
            response = new GetPedInfoRsp();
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

        /// <summary>
        /// Same flow. In multi-command mode the increase request is only queued, and this call
        /// returns null without touching the terminal.
        /// </summary>
        public ExecutionResult IncreaseKsn(IncreaseKsnReq request, out IncreaseKsnRsp response)
        {
            response = new IncreaseKsnRsp();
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

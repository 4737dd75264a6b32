using System;
using System.Runtime.InteropServices;

namespace POSLink2
{
    /// <summary>
    /// API處理傳輸結果回傳的類別.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("6917E2F9-2C92-4A8F-A050-E41C0D2FC56F")]
    public class ExecutionResult
    {
        /// <summary>
        /// The Guid stays fixed so registered COM clients keep binding. With AutoDual, the order of
        /// public members forms the exposed interface, so reordering them changes its layout.
        /// </summary>
        private Code _errorCode;

        /// <summary>
        /// 定義返回代碼型態
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// 未知的錯誤
            /// </summary>
            UnknownError = -1,
            /// <summary>
            /// 成功
            /// </summary>
            Ok = 0,
            /// <summary>
            /// 接受命令回復逾時
            /// </summary>
            RecvAckTimeout = 1,
            /// <summary>
            /// 接受資料回復逾時
            /// </summary>
            RecvDataTimeout = 2,
            /// <summary>
            /// 連線錯誤
            /// </summary>
            ConnectError = 3,
            /// <summary>
            /// 傳送資料錯誤
            /// </summary>
            SendDataError = 4,
            /// <summary>
            /// 傳送命令回復的錯誤
            /// </summary>
            RecvAckError = 5,
            /// <summary>
            /// 接受資料回復的錯誤
            /// </summary>
            RecvDataError = 6,
            /// <summary>
            /// 來自伺服器的非成功狀態碼
            /// </summary>
            ExceptionalHttpStatusCode = 7,
            /// <summary>
            /// 自行攻計算與終端機回傳的對比錯誤
            /// </summary>
            LrcError = 8,
            /// <summary>
            /// 封包請求錯誤
            /// </summary>
            PackRequestError = 9

        };

        /// <summary>
        /// 元件內或者API文件可能使用到的錯誤訊息
        /// </summary>
        internal static class Message
        {
            /// <summary>
            /// These strings pair with Code members by name, except Succ, which goes with Ok.
            /// </summary>
            public const string Succ = "Process Success";
            public const string RecvAckTimeout = "Recv Ack Timeout";
            public const string RecvDataTimeout = "Recv Data Timeout";
            public const string ConnectError = "Connect Error";
            public const string SendDataError = "Send Data Error";
            public const string RecvAckError = "Recv Ack Error";
            public const string RecvDataError = "Recv Data Error";
            public const string ExceptionalHttpStatusCode = "Exceptional Http Status Code";
            public const string LrcError = "Lrc Error";
            public const string PackRequestError = "Pack Request Error";
            public const string UnknownError = "Unknown Error";
        }

        /// <summary>
        /// 基本建構式 ErrorCode 初始化為UnkownError 
        /// </summary>
        public ExecutionResult()
        {
            // Starts as UnknownError so a result whose code is never set reads as a failure rather
            // than Ok.
            this._errorCode = Code.UnknownError;
        }

        /// <summary>
        /// 設定返回碼
        /// </summary>
        /// <param name="errorCode"></param>
        internal void SetErrorCode(Code errorCode)
        {
            // Internal, so only this library assigns the code and COM callers can only read it.
            this._errorCode = errorCode;
        }

        /// <summary>
        /// 取得返回碼
        /// </summary>
        /// <returns></returns>
        public Code GetErrorCode()
        {
            // Callers compare against the numeric Code values, so existing members must keep their
            // numbers.
            return this._errorCode;
        }
    }
}

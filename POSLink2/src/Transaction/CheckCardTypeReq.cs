using POSLink2.Const;
using POSLink2.Util;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Transaction
{
    /// <summary>
    /// Request message parameter of CheckCardType API
    /// </summary>
    [ComVisible(true)]
    [Guid("CA330DAE-EF68-4578-95AB-CCA91E5CDF3C")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [System.Obsolete]
    public class CheckCardTypeReq : Request
    {
        /// <summary>
        /// Kept as the wire string rather than the enum because Pack writes it verbatim. The
        /// TransactionType property converts in both directions.
        /// </summary>
        private string _transactionType;    // M / 1AN
        private AmountReq _amountInformation;   // O / AmountReq

        // 1. Trace information
        private TraceReq _traceInformation;     // M / TraceReq
        
        // 2. Original txn information
        private Original _original;             // O / Original _.

        /// <summary>
        /// 初始化此類別參數變數
        /// Init parameter of this class
        /// </summary>
        public CheckCardTypeReq() 
        {
            // Pack dereferences the amount and trace objects, so both start as empty instances.
            // _original stays null and is passed to the trace segment as is.
            _transactionType = string.Empty;
            _amountInformation = new AmountReq();
            _traceInformation = new TraceReq();
        }

        /// <summary>
        /// 將CheckCardType-Rq依照Host規範組合成Message
        /// Combile the parmeters to POSLink Message which request from client.
        /// </summary>
        /// <returns></returns>
        internal byte[] Pack()
        {
            string content = "";
            // This STX character only marks the frame start while the string is built. It is cut
            // off before encoding and written as raw byte 2 into buffer[0].
            content += "\u0002";
            content += "T14";
            content += "\u001C";
            content += "1.62";
            content += "\u001C";
            // Every FS is written even when the segment after it is empty, so each field keeps its
            // position in the frame.
            content += _transactionType;
            content += "\u001C";
            content += _amountInformation.MakeAmountRequestInfo();
            content += "\u001C";
            content += _traceInformation.MakeTraceRequestInfo(_original);
            content += "\u0003";
            // The LRC covers everything after STX, up to and including ETX. UTF-8 may turn one
            // character into several bytes, so the lengths below count bytes, not characters.
            byte[] contentBytes = Encoding.GetEncoding("utf-8").GetBytes(content.Substring(1, content.Length-1));
            byte LRC = Common.CreateLrc(contentBytes);
            // Buffer = 1 Byte STX + Content Bytes + 1 Byte LRC
            byte[] buffer = new byte[contentBytes.Length + 2];
            buffer[0] = 2;
            System.Array.Copy(contentBytes, 0, buffer, 1, contentBytes.Length);
            // Example: 30 content bytes give a 32-byte buffer, with STX at index 0, content at
            // 1..30 and LRC at 31.
            buffer[contentBytes.Length + 1] = LRC;
            return buffer;
        }

        /// <summary>
        /// Transaction type. <see cref="Const.TransType"/>
        /// </summary>
        public TransType TransactionType
        {
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// Amount related information <see cref="Util.AmountReq"/>
        /// </summary>
        public AmountReq AmountInformation
        {
            // Pack calls into this object without a null check, so setting null here makes Pack
            // throw a NullReferenceException.
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        /// <summary>
        /// Trace information <see cref="Util.TraceReq"/>
        /// </summary>
        public TraceReq TraceInformation
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }

        /// <summary>
        /// Original transaction information <see cref="Util.Original"/>
        /// </summary>
        public Original Original
        {
            get { return _original; }
            set { _original = value; }
        }
    }
}

/*
 * Parses a reversal response record from a single string into thirteen positional values and
 * exposes them as properties. UnPack splits the input on the 0x1F unit separator, passes the
 * pieces through Common.FillStringArray, and assigns indices 0 through 12 to fields in a fixed
 * order. OrigTransType converts its stored string to the TransType enum on each read. UnPack
 * overwrites every field each time it runs, and the setters let callers overwrite any value after
 * parsing.
 */
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Util
{
    /// <summary>
    /// 冲正响应数据类
    /// </summary>
    [ComVisible(true)]
    [Guid("D8BD962B-056C-4835-8D52-F330794202B7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TorRsp
    {
        /// <summary>
        /// 记录类型
        /// </summary>
        private string _recordType;

        /// <summary>
        /// 冲正时间戳
        /// </summary>
        private string _reversalTimeStamp;

        /// <summary>
        /// 响应码
        /// </summary>
        private string _hostResponseCode;

        /// <summary>
        /// 响应描述
        /// </summary>
        private string _hostResponseMessage;

        /// <summary>
        /// Host reference number
        /// </summary>
        private string _hostRefNum;

        /// <summary>
        /// Gateway reference number
        /// </summary>
        private string _gatewayTransactionID;

        /// <summary>
        /// 原始交易金额
        /// </summary>
        private string _origAmount;

        /// <summary>
        /// 原始交易PAN
        /// </summary>
        private string _maskedPan;

        /// <summary>
        /// 原始交易批次号
        /// </summary>
        private string _batchNo;

        /// <summary>
        /// 授权码
        /// </summary>
        private string _reversalAuthCode;

        /// <summary>
        /// 原始交易类型
        /// </summary>
        private string _origTransType;

        /// <summary>
        /// 交易日期时间
        /// </summary>
        private string _origTransDateTime;

        /// <summary>
        /// 交易授权码
        /// </summary>
        private string _origTransAuthCode;

        /// <summary>
        /// Fields stay null until UnPack runs. Every string getter returns null on a fresh
        /// instance, and OrigTransType hands null to Common.ParseStringToTransType.
        /// </summary>
        public TorRsp()
        {
        }

        /// <summary>
        /// 解析冲正响应数据
        /// </summary>
        /// <param name="strTorInfo">冲正数据</param>
        /// <returns>操作是否成功</returns>
        internal bool UnPack(string strTorInfo)
        {
            // A null argument throws NullReferenceException here. Split keeps empty entries, so
            // two adjacent separators still yield an empty string at that index, and later values
            // keep their positions.
            var strAuthResponseArray = strTorInfo.Split(new[] { '\x1f' });

            // Indices up to 12 are read below, so the array returned here must hold at least
            // thirteen entries; otherwise the assignments throw IndexOutOfRangeException. Entries
            // beyond index 12 are ignored.
            strAuthResponseArray = Common.FillStringArray(strAuthResponseArray);

            // The mapping is purely positional: 0 record type, 1 reversal time stamp, 2 host
            // response code, 3 host message, 4 host reference, 5 gateway transaction ID, 6
            // original amount, 7 masked PAN, 8 batch number, 9 reversal auth code, 10 original
            // transaction type, 11 original date-time, 12 original auth code.
            _recordType = strAuthResponseArray[0];

            _reversalTimeStamp = strAuthResponseArray[1];

            _hostResponseCode = strAuthResponseArray[2];

            _hostResponseMessage = strAuthResponseArray[3];

            _hostRefNum = strAuthResponseArray[4];

            _gatewayTransactionID = strAuthResponseArray[5];

            _origAmount = strAuthResponseArray[6];

            _maskedPan = strAuthResponseArray[7];

            _batchNo = strAuthResponseArray[8];

            _reversalAuthCode = strAuthResponseArray[9];

            // Stored as the raw string; conversion to TransType happens only in the OrigTransType
            // getter.
            _origTransType = strAuthResponseArray[10];

            _origTransDateTime = strAuthResponseArray[11];

            _origTransAuthCode = strAuthResponseArray[12];

            // No path returns false. Malformed input surfaces as an exception from the lines
            // above, not as a false result.
            return true;
        }

        /// <summary>
        /// 冲正数据的记录类型
        /// </summary>
        public string RecordType
        {
            get { return _recordType; }
            set { _recordType = value; }
        }

        /// <summary>
        /// 冲正数据的冲正时间戳
        /// </summary>
        public string ReversalTimeStamp
        {
            get { return _reversalTimeStamp; }
            set { _reversalTimeStamp = value; }
        }

        /// <summary>
        /// 冲正数据的响应码
        /// </summary>
        public string HostResponseCode
        {
            get { return _hostResponseCode; }
            set { _hostResponseCode = value; }
        }

        /// <summary>
        /// 冲正数据的响应描述
        /// </summary>
        public string HostResponseMessage
        {
            get { return _hostResponseMessage; }
            set { _hostResponseMessage = value; }
        }

        /// <summary>
        /// 冲正数据的Host reference number
        /// </summary>
        public string HostRefNum
        {
            get { return _hostRefNum; }
            set { _hostRefNum = value; }
        }

        /// <summary>
        /// Gateway reference number
        /// </summary>
        public string GatewayTransactionID
        {
            get { return _gatewayTransactionID; }
            set { _gatewayTransactionID = value; }
        }

        /// <summary>
        /// 冲正数据原始交易金额
        /// </summary>
        public string OrigAmount
        {
            get { return _origAmount; }
            set { _origAmount = value; }
        }

        /// <summary>
        /// 冲正数据原始交易PAN
        /// </summary>
        public string MaskedPan
        {
            get { return _maskedPan; }
            set { _maskedPan = value; }
        }

        /// <summary>
        /// 冲正数据原始交易批次号
        /// </summary>
        public string BatchNo
        {
            get { return _batchNo; }
            set { _batchNo = value; }
        }

        /// <summary>
        /// 冲正数据的授权码
        /// </summary>
        public string ReversalAuthCode
        {
            get { return _reversalAuthCode; }
            set { _reversalAuthCode = value; }
        }

        /// <summary>
        /// 冲正数据原始交易类型
        /// </summary>
        public TransType OrigTransType
        {
            // The setter stores the string form, so a value set here is what a later read parses
            // back. A later UnPack call replaces it with whatever index 10 held.
            get { return Common.ParseStringToTransType(_origTransType); }
            set { _origTransType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// 冲正数据交易日期时间
        /// </summary>
        public string OrigTransDateTime
        {
            get { return _origTransDateTime; }
            set { _origTransDateTime = value; }
        }

        /// <summary>
        /// 冲正数据交易授权码
        /// </summary>
        public string OrigTransAuthCode
        {
            get { return _origTransAuthCode; }
            set { _origTransAuthCode = value; }
        }
    }
}

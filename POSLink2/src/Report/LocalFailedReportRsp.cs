/*
 * Parses a failed-report reply. UnPack decodes the bytes as ISO-8859-1, trims the framing
 * characters and splits on Asc.Fs. It then reads the response code, message, edc type and
 * transaction type strings by index, and hands the host, amount, account and trace sections to the
 * objects created in the constructor, which parse them in place.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Report
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("EEB8E515-3D16-4248-826A-7AC4B9876523")]
    public class LocalFailedReportRsp:Response
    {
        private HostRsp _hostInformation;
        private string _edcType;
        private string _transactionType;
        private AmountRsp _amountInformation;
        private AccountRsp _accountInformation;
        private TraceRsp _traceInformation;

        public LocalFailedReportRsp()
        {
            _hostInformation = new HostRsp();
            _amountInformation = new AmountRsp();
            _accountInformation = new AccountRsp();
            _traceInformation = new TraceRsp();
        }

        internal bool UnPack(byte[] buffer)
        {
            var response = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // A reply under 5 characters returns false and leaves every field unchanged.
            if (response.Length < 5) return  false;


            // Removes three leading and two trailing characters; the length check above keeps the
            // Substring length from going negative.
            response = response.Substring(3, response.Length - 5);
            var values = Common.FillStringArray(response.Split((char)Asc.Fs));

            // Index 4 is not read, and host data starts at 5. The highest index read is 10, so the
            // filled array needs at least 11 entries.
            _responseCode = values[2];
            _responseMessage = values[3];
            _hostInformation.UnPack(values[5]);
            _edcType = values[6];
            _transactionType = values[7];
            _amountInformation.UnPack(values[8]);
            _accountInformation.UnPack(values[9]);
            _traceInformation.UnPack(values[10]);
            return true;
        }

        /// <summary>
        /// Always returns false; this class does not parse JSON.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer) {return false;}

        #region Getter/Setter

        public HostRsp HostInformation
        {
            get { return _hostInformation; }
            set { _hostInformation = value; }
        }

        public EdcType EdcType
        {
            get
            {
                return Common.ParseStringToEdcType(_edcType);
            }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        public TransType TransactionType
        {
            get
            {
                return Common.ParseStringToTransType(_transactionType);
            }
            set
            {
                _transactionType = Common.ParseTransTypeToString(value);
            }
        }

        public AmountRsp AmountInformation
        {
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        public AccountRsp AccountInformation
        {
            get { return _accountInformation; }
            set { _accountInformation = value; }
        }

        public TraceRsp TraceInformation
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }
        #endregion
    }
}

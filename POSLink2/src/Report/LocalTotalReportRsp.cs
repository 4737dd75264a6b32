/*
 * Parses a total report reply. After the usual trimming and the split on Asc.Fs, the raw type code
 * at index 4 is stored and also passed to Totals.Unpack, which uses it to decide how to read the
 * totals text at index 5.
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
    [Guid("DB5955C0-C1C3-4298-8386-7957D91EE394")]
    public class LocalTotalReportRsp:Response
    {
        private string _edcType;
        private Totals _totals;

        public LocalTotalReportRsp()
        {
            _totals = new Totals();
        }

        internal bool UnPack(byte[] buffer)
        {
            var response = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            if (response.Length < 5) return  false;


            response = response.Substring(3, response.Length - 5);
            var values = Common.FillStringArray(response.Split((char)Asc.Fs));

            _responseCode = values[2];
            _responseMessage = values[3];

            _edcType = values[4];
            // The Totals object is reused across calls and only the groups chosen by the code are
            // overwritten, so for a single-type code the other groups keep their earlier or
            // default values.
            _totals.Unpack(_edcType, values[5]);
            return true;
        }

        /// <summary>
        /// Always returns false; this class does not parse JSON.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer) { return false; }

        #region Getter/Setter

        public EdcType EdcType
        {
            get
            {
                return Common.ParseStringToEdcType(_edcType);
            }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }
        public Totals Totals
        {
            get { return _totals; }
            set { _totals = value; }
        }
        #endregion
    }
}

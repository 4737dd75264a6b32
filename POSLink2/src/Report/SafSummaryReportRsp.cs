/*
 * Parses a Saf summary reply into a card count section and a card amount section; both are created
 * up front and filled in place by their own UnPack methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using POSLink2.Const;

namespace POSLink2.Report
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("80EA1217-B4FE-4912-8AC9-59E934228536")]
    public class SafSummaryReportRsp : Response
    {
       
        private CardTotalCount _cardTotalCount;
        private CardTotalAmount _cardTotalAmount;

        public SafSummaryReportRsp()
        {
            _cardTotalCount = new CardTotalCount();
            _cardTotalAmount = new CardTotalAmount();
        }

        internal bool UnPack(byte[] buffer)
        {
            var response = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // A reply under 5 characters returns false and leaves both sections untouched.
            if (response.Length < 5) return  false;


            // After three leading and two trailing characters are removed and the rest is split on
            // Asc.Fs, indexes 2 to 5 are read, so the filled array needs at least 6 entries.
            response = response.Substring(3, response.Length- (3 + 2));
            var values = Common.FillStringArray(response.Split((char)Asc.Fs));

            _responseCode = values[2];
            _responseMessage = values[3];

            _cardTotalCount.UnPack(values[4]);
            _cardTotalAmount.UnPack(values[5]);
            return true;
        }

        internal override bool UnPackJson(byte[] buffer) { return false; }

        public CardTotalCount CardTotalCount
        {
            get { return _cardTotalCount; }
            set { _cardTotalCount = value; }
        }

        public CardTotalAmount CardTotalAmount
        {
            get { return _cardTotalAmount; }
            set { _cardTotalAmount = value; }
        }
    }
}

/*
 * Holds per-card-type totals decoded from the totals text of a total report reply. Using the type
 * code, Unpack decides whether the text carries every group, separated by Asc.Amp, or a single
 * group. Each group is split on Asc.Equal and passed to the matching Value method, which assigns
 * the values to properties in a fixed positional order. All seven totals objects are created up
 * front, so groups absent from a reply keep their earlier content.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Report
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("413DC20D-2078-4441-B025-D2E027A455F7")]
    public class Totals
    {
        private CreditTotals _creditTotals;
        private DebitTotals _debitTotals;
        private EbtTotals _ebtTotals;
        private GiftTotals _giftTotals;
        private LoyaltyTotals _loyaltyTotals;
        private CashTotals _cashTotals;
        private CheckTotals _checkTotals;


        /// <summary>
        /// Creating every group here lets Unpack and the getters work whatever type code arrives,
        /// unless a setter has since replaced a group with null.
        /// </summary>
        public Totals()
        {
            _creditTotals = new CreditTotals();
            _debitTotals = new DebitTotals();
            _ebtTotals = new EbtTotals();
            _giftTotals = new GiftTotals();
            _loyaltyTotals = new LoyaltyTotals();
            _cashTotals = new CashTotals();
            _checkTotals = new CheckTotals();
        }

        /// <summary>
        /// The type code is the raw string from the reply and is matched by exact text. "00" takes
        /// the multi-group path, "01" to "07" each route to one group, and any other code, null
        /// included, leaves every group unchanged.
        /// </summary>
        internal void Unpack(string edcType, String response)
        {

            String[] lines;
            int lpos;


            if (edcType == "00")
            {
                // Groups are read in the fixed order credit, debit, Ebt, gift, loyalty, cash,
                // check, so the seventh group is at index 6 and the filled array needs at least 7
                // entries. A missing or reordered group shifts every later group into the wrong
                // object.
                lines = response.Split((char) Asc.Amp);
                lines = Common.FillStringArray(lines);
                lpos = 0;

                CreditValue(lines[lpos++].Split((char)Asc.Equal));
                DebitValue(lines[lpos++].Split((char)Asc.Equal));
                EbtValue(lines[lpos++].Split((char)Asc.Equal));
                GiftValue(lines[lpos++].Split((char)Asc.Equal));
                LoyaltyValue(lines[lpos++].Split((char)Asc.Equal));
                CashValue(lines[lpos++].Split((char)Asc.Equal));
                CheckValue(lines[lpos++].Split((char)Asc.Equal));

                return;
            }

            // Here the whole text is one group; each Value method passes it through
            // Common.FillStringArray again before indexing.
            lines = response.Split((char)Asc.Equal);
            switch (edcType)
            {
                case "01":
                    CreditValue(lines);
                    break;
                case "02":
                    DebitValue(lines);
                    break;
                case "03":
                    EbtValue(lines);
                    break;
                case "04":
                    GiftValue(lines);
                    break;
                case "05":
                    LoyaltyValue(lines);
                    break;
                case "06":
                    CashValue(lines);
                    break;
                case "07":
                    CheckValue(lines);
                    break;
            }

        }

        /// <summary>
        /// Reads ten values as count, amount pairs for sale, forced, return, auth and postauth.
        /// Example: "2=1000=0=0=1=250=0=0=0=0" sets SaleCount "2", SaleAmount "1000", ReturnCount
        /// "1" and ReturnAmount "250". Values are kept as text and not converted.
        /// </summary>
        internal void CreditValue(string[] list)
        {
            int pos = 0;

            list = Common.FillStringArray(list);
            _creditTotals.SaleCount = list[pos++];
            _creditTotals.SaleAmount = list[pos++];
            _creditTotals.ForcedCount = list[pos++];
            _creditTotals.ForcedAmount = list[pos++];
            _creditTotals.ReturnCount = list[pos++];
            _creditTotals.ReturnAmount = list[pos++];
            _creditTotals.AuthCount = list[pos++];
            _creditTotals.AuthAmount = list[pos++];
            _creditTotals.PostauthCount = list[pos++];
            _creditTotals.PostauthAmount = list[pos++];
        }
        /// <summary>
        /// Eight values as sale, return, auth and postauth pairs; there is no forced pair, so a
        /// debit group is two positions shorter than a credit group.
        /// </summary>
        internal void DebitValue(string[] list)
        {
            int pos = 0;
            list = Common.FillStringArray(list);
            _debitTotals.SaleCount = list[pos++];
            _debitTotals.SaleAmount = list[pos++];
       
            _debitTotals.ReturnCount = list[pos++];
            _debitTotals.ReturnAmount = list[pos++];
          
            _debitTotals.AuthCount = list[pos++];
            _debitTotals.AuthAmount = list[pos++];
            _debitTotals.PostauthCount = list[pos++];
            _debitTotals.PostauthAmount = list[pos++];
        }
        /// <summary>
        /// Ten values as sale, return, withdrawal, auth and postauth pairs; the last read uses pos
        /// without incrementing it and lands on index 9.
        /// </summary>
        internal void EbtValue(string[] list)
        {
            int pos = 0;
            list = Common.FillStringArray(list);
            _ebtTotals.SaleCount = list[pos++];
            _ebtTotals.SaleAmount = list[pos++];
            
            _ebtTotals.ReturnCount = list[pos++];
            _ebtTotals.ReturnAmount = list[pos++];
            _ebtTotals.WithdrawalCount = list[pos++];
            _ebtTotals.WithdrawalAmount = list[pos++];
            _ebtTotals.AuthCount = list[pos++];
            _ebtTotals.AuthAmount = list[pos++];
            _ebtTotals.PostauthCount = list[pos++];
            _ebtTotals.PostauthAmount = list[pos];
      
        }
        /// <summary>
        /// Twenty-two values in eleven count, amount pairs, in the order sale, auth, postauth,
        /// activate, issue, add, return, forced, cashout, deactivate, adjust; the highest index
        /// read is 21.
        /// </summary>
        internal void GiftValue(string[] list)
        {
            int pos = 0;
            list = Common.FillStringArray(list);
            _giftTotals.SaleCount = list[pos++];
            _giftTotals.SaleAmount = list[pos++];
            _giftTotals.AuthCount = list[pos++];
            _giftTotals.AuthAmount = list[pos++];
            _giftTotals.PostauthCount = list[pos++];
            _giftTotals.PostauthAmount = list[pos++];
            _giftTotals.ActivateCount = list[pos++];
            _giftTotals.ActivateAmount = list[pos++];
            _giftTotals.IssueCount = list[pos++];
            _giftTotals.IssueAmount = list[pos++];
            _giftTotals.AddCount = list[pos++];
            _giftTotals.AddAmount = list[pos++];
            _giftTotals.ReturnCount = list[pos++];
            _giftTotals.ReturnAmount = list[pos++];
            _giftTotals.ForcedCount = list[pos++];
            _giftTotals.ForcedAmount = list[pos++];
            _giftTotals.CashoutCount = list[pos++];
            _giftTotals.CashoutAmount = list[pos++];
            _giftTotals.DeactivateCount = list[pos++];
            _giftTotals.DeactivateAmount = list[pos++];
            _giftTotals.AdjustCount = list[pos++];
            _giftTotals.AdjustAmount = list[pos++];
         
         
        }
        /// <summary>
        /// Fourteen values in seven pairs: redeem, issue, add, return, forced, activate and
        /// deactivate, ending at index 13.
        /// </summary>
        internal void LoyaltyValue(string[] list)
        {
            int pos = 0;
            list = Common.FillStringArray(list);
            _loyaltyTotals.RedeemCount = list[pos++];
            _loyaltyTotals.RedeemAmount = list[pos++];
            _loyaltyTotals.IssueCount = list[pos++];
            _loyaltyTotals.IssueAmount = list[pos++];
            _loyaltyTotals.AddCount = list[pos++];
            _loyaltyTotals.AddAmount = list[pos++];
            _loyaltyTotals.ReturnCount = list[pos++];
            _loyaltyTotals.ReturnAmount = list[pos++];
            _loyaltyTotals.ForcedCount = list[pos++];
            _loyaltyTotals.ForcedAmount = list[pos++];
            _loyaltyTotals.ActivateCount = list[pos++];
            _loyaltyTotals.ActivateAmount = list[pos++];
            _loyaltyTotals.DeactivateCount = list[pos++];
            _loyaltyTotals.DeactivateAmount = list[pos];
        }
        /// <summary>
        /// Four values: the sale pair, then the return pair, at indexes 0 to 3.
        /// </summary>
        internal void CashValue(string[] list)
        {
            int pos = 0;

            list = Common.FillStringArray(list);
            _cashTotals.SaleCount = list[pos++];
            _cashTotals.SaleAmount = list[pos++];
            _cashTotals.ReturnCount = list[pos++];
            _cashTotals.ReturnAmount = list[pos];
         
           
        }
        /// <summary>
        /// Four values: the sale pair, then the adjust pair, at indexes 0 to 3.
        /// </summary>
        internal void CheckValue(string[] list)
        {
            int pos = 0;
            list = Common.FillStringArray(list);
            _checkTotals.SaleCount = list[pos++];
            _checkTotals.SaleAmount = list[pos++];
            _checkTotals.AdjustCount = list[pos++];
            _checkTotals.AdjustAmount = list[pos];
      
        }

        #region Getter/Setter

        /// <summary>
        /// Setters replace a whole group object, and Unpack writes into whatever object is current,
        /// so setting one to null makes the next Unpack that reaches that group throw.
        /// </summary>
        public CreditTotals CreditTotals
        {
            get { return _creditTotals; }
            set { _creditTotals = value; }
        }

        public DebitTotals DebitTotals
        {
            get { return _debitTotals; }
            set { _debitTotals = value; }
        }

        public EbtTotals EbtTotals
        {
            get { return _ebtTotals; }
            set { _ebtTotals = value; }
        }

        public GiftTotals GiftTotals
        {
            get { return _giftTotals; }
            set { _giftTotals = value; }
        }

        public LoyaltyTotals LoyaltyTotals
        {
            get { return _loyaltyTotals; }
            set { _loyaltyTotals = value; }
        }
        public CashTotals CashTotals
        {
            get { return _cashTotals; }
            set { _cashTotals = value; }
        }

        public CheckTotals CheckTotals
        {
            get { return _checkTotals;}
            set { _checkTotals = value; }
        } 
        #endregion

    }
}

/*
 * Holds nineteen on/off prompt settings and renders them as a fixed-width string of 32 '0' and '1'
 * digits. MakeTransactionPromptBitmap writes one digit per flag in a fixed order, from
 * ConfirmTotalAmount first to ExpdPrompt last, and pads the remainder with '0'.
 * TransactionBehavior owns an instance and places this string after its DISTRANSPROMPTS key. The
 * class is exposed to COM with an AutoDual interface, so its public property list is part of the
 * interface that COM clients bind to.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 交易界面提示类
    /// </summary>
    [ComVisible(true)]
    [Guid("7FEB1069-5742-450E-A886-6DCB9DC00643")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TransactionPromptBitmap
    {
        /// <summary>
        /// ConfirmTotalAmount
        /// </summary>
        private bool _confirmTotalAmount;

        /// <summary>
        /// ConfirmSurchargeAmount
        /// </summary>
        private bool _confirmSurchargeAmount;

        /// <summary>
        /// ConfirmVoidTransaction
        /// </summary>
        private bool _confirmVoidTransaction;

        /// <summary>
        /// AvsAddress
        /// </summary>
        private bool _avsAddress;

        /// <summary>
        /// AvsZip
        /// </summary>
        private bool _avsZip;

        /// <summary>
        /// 输入税单
        /// </summary>
        private bool _tax;

        /// <summary>
        /// 输入CVV2/CID
        /// </summary>
        private bool _cvv;

        /// <summary>
        /// 输入Cashback金额
        /// </summary>
        private bool _cashback;

        /// <summary>
        /// 输入ClerkOrServerId
        /// </summary>
        private bool _clerkOrServerId;

        /// <summary>
        /// 输入OrderNumOrPoNum
        /// </summary>
        private bool _orderNumOrPoNum;

        /// <summary>
        /// 输入InvoiceNum
        /// </summary>
        private bool _invoiceNum;

        /// <summary>
        /// 输入DebitAccount
        /// </summary>
        private bool _debitAccount;

        /// <summary>
        /// 输入GiftCvdOrPin
        /// </summary>
        private bool _giftCvdOrPin;

        /// <summary>
        /// 输入GiftTenderType
        /// </summary>
        private bool _giftTenderType;

        /// <summary>
        /// 输入GiftSaleMode
        /// </summary>
        private bool _giftSaleMode;

        /// <summary>
        /// 输入ShiftId
        /// </summary>
        private bool _shiftId;

        /// <summary>
        /// 输入TableNum
        /// </summary>
        private bool _tableNum;

        /// <summary>
        /// 输入GUESTNUM
        /// </summary>
        private bool _guestNum;

        /// <summary>
        /// 输入EXPDPROMPT
        /// </summary>
        private bool _expdPrompt;

        /// <summary>
        /// These assignments restate the default for bool fields. An untouched instance renders all
        /// nineteen flag positions as '1', because ParseBoolToString maps false to "1".
        /// </summary>
        public TransactionPromptBitmap()
        {
            _confirmTotalAmount = false;

            _confirmSurchargeAmount = false;

            _confirmVoidTransaction = false;

            _avsAddress = false;

            _avsZip = false;

            _tax = false;

            _cvv = false;

            _cashback = false;

            _clerkOrServerId = false;

            _orderNumOrPoNum = false;

            _invoiceNum = false;

            _debitAccount = false;

            _giftCvdOrPin = false;

            _giftTenderType = false;

            _giftSaleMode = false;

            _shiftId = false;

            _tableNum = false;

            _guestNum = false;

            _expdPrompt = false;
        }

        /// <summary>
        /// 完成交易界面提示类
        /// </summary>
        /// <returns>交易界面提示类</returns>
        internal string MakeTransactionPromptBitmap()
        {
            // A flag is identified only by its position in the string: character 0 is
            // ConfirmTotalAmount and character 18 is ExpdPrompt. Inserting or reordering a line
            // below shifts every later flag.
            var strTransactionPromptBitmap = "";

            strTransactionPromptBitmap += ParseBoolToString(_confirmTotalAmount);

            strTransactionPromptBitmap += ParseBoolToString(_confirmSurchargeAmount);

            strTransactionPromptBitmap += ParseBoolToString(_confirmVoidTransaction);

            // AvsAddress is character 3 and AvsZip, below, is character 4.
            strTransactionPromptBitmap += ParseBoolToString(_avsAddress);

            strTransactionPromptBitmap += ParseBoolToString(_avsZip);

            strTransactionPromptBitmap += ParseBoolToString(_tax);

            // Cvv is character 6; Cashback, below, is character 7.
            strTransactionPromptBitmap += ParseBoolToString(_cvv);

            strTransactionPromptBitmap += ParseBoolToString(_cashback);

            strTransactionPromptBitmap += ParseBoolToString(_clerkOrServerId);

            strTransactionPromptBitmap += ParseBoolToString(_orderNumOrPoNum);

            strTransactionPromptBitmap += ParseBoolToString(_invoiceNum);

            strTransactionPromptBitmap += ParseBoolToString(_debitAccount);

            strTransactionPromptBitmap += ParseBoolToString(_giftCvdOrPin);

            // The gift-related flags occupy characters 12 through 14.
            strTransactionPromptBitmap += ParseBoolToString(_giftTenderType);

            strTransactionPromptBitmap += ParseBoolToString(_giftSaleMode);

            strTransactionPromptBitmap += ParseBoolToString(_shiftId);

            strTransactionPromptBitmap += ParseBoolToString(_tableNum);

            strTransactionPromptBitmap += ParseBoolToString(_guestNum);

            // ExpdPrompt is the nineteenth and last flag, at index 18, so the string is 19
            // characters long at this point.
            strTransactionPromptBitmap += ParseBoolToString(_expdPrompt);

            // Pads to 32 characters, so 32 - 19 = 13 zeros are appended. If the string ever passed
            // 32 characters, nCount would be negative, the loop would not run, and nothing would
            // be cut off.
            int nCount = 32 - strTransactionPromptBitmap.Length;

            for (var i = 0; i < nCount; i++)
            {
                // Padding uses '0', which is also the digit ParseBoolToString returns for a true
                // flag.
                strTransactionPromptBitmap += "0";
            }

            // Example: with only Cvv set to true, the result is six '1's, then '0', then twelve
            // '1's, then thirteen '0's, for 32 characters in all.
            return strTransactionPromptBitmap;
        }

        /// <summary>
        /// 解析布尔值
        /// </summary>
        /// <param name="data">布尔值</param>
        /// <returns>Bit值</returns>
        private string ParseBoolToString(bool data)
        {
            // A true flag yields "0" and false yields "1". Every position in the bitmap goes
            // through this one mapping, so changing it would flip all nineteen positions at once.
            if (data)
                return "0";

            return "1";
        }

        /// <summary>
        /// ConfirmTotalAmount
        /// </summary>
        public bool ConfirmTotalAmount
        {
            // Setting this to true puts '0' at character 0 of the bitmap.
            get { return _confirmTotalAmount; }
            set { _confirmTotalAmount = value; }
        }

        /// <summary>
        /// ConfirmSurchargeAmount
        /// </summary>
        public bool ConfirmSurchargeAmount
        {
            get { return _confirmSurchargeAmount; }
            set { _confirmSurchargeAmount = value; }
        }

        /// <summary>
        /// ConfirmVoidTransaction
        /// </summary>
        public bool ConfirmVoidTransaction
        {
            get { return _confirmVoidTransaction; }
            set { _confirmVoidTransaction = value; }
        }

        /// <summary>
        /// AvsAddress
        /// </summary>
        public bool AvsAddress
        {
            get { return _avsAddress; }
            set { _avsAddress = value; }
        }

        /// <summary>
        /// AvsZip
        /// </summary>
        public bool AvsZip
        {
            get { return _avsZip; }
            set { _avsZip = value; }
        }

        /// <summary>
        /// 输入税单
        /// </summary>
        public bool Tax
        {
            get { return _tax; }
            set { _tax = value; }
        }

        /// <summary>
        /// 输入CVV2/CID
        /// </summary>
        public bool Cvv
        {
            // Setting this to true puts '0' at character 6 of the bitmap.
            get { return _cvv; }
            set { _cvv = value; }
        }

        /// <summary>
        /// 输入Cashback金额
        /// </summary>
        public bool Cashback
        {
            get { return _cashback; }
            set { _cashback = value; }
        }

        /// <summary>
        /// 输入ClerkOrServerId
        /// </summary>
        public bool ClerkOrServerId
        {
            get { return _clerkOrServerId; }
            set { _clerkOrServerId = value; }
        }

        /// <summary>
        /// 输入OrderNumOrPoNum
        /// </summary>
        public bool OrderNumOrPoNum
        {
            get { return _orderNumOrPoNum; }
            set { _orderNumOrPoNum = value; }
        }

        /// <summary>
        /// 输入InvoiceNum
        /// </summary>
        public bool InvoiceNum
        {
            get { return _invoiceNum; }
            set { _invoiceNum = value; }
        }

        /// <summary>
        /// 输入DebitAccount
        /// </summary>
        public bool DebitAccount
        {
            get { return _debitAccount; }
            set { _debitAccount = value; }
        }

        /// <summary>
        /// 输入GiftCvdOrPin
        /// </summary>
        public bool GiftCvdOrPin
        {
            get { return _giftCvdOrPin; }
            set { _giftCvdOrPin = value; }
        }

        /// <summary>
        /// 输入GiftTenderType
        /// </summary>
        public bool GiftTenderType
        {
            get { return _giftTenderType; }
            set { _giftTenderType = value; }
        }

        /// <summary>
        /// 输入GiftSaleMode
        /// </summary>
        public bool GiftSaleMode
        {
            get { return _giftSaleMode; }
            set { _giftSaleMode = value; }
        }

        /// <summary>
        /// 输入ShiftId
        /// </summary>
        public bool ShiftId
        {
            get { return _shiftId; }
            set { _shiftId = value; }
        }

        /// <summary>
        /// 输入TableNum
        /// </summary>
        public bool TableNum
        {
            get { return _tableNum; }
            set { _tableNum = value; }
        }

        /// <summary>
        /// 输入GUESTNUM
        /// </summary>
        public bool GuestNum
        {
            get { return _guestNum; }
            set { _guestNum = value; }
        }

        /// <summary>
        /// 输入EXPDPROMPT
        /// </summary>
        public bool ExpdPrompt
        {
            // ExpdPrompt maps to character 18, the last flag before the zero padding.
            get { return _expdPrompt; }
            set { _expdPrompt = value; }
        }
    }
}

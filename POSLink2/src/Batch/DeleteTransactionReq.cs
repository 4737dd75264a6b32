using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Batch
{
    /// <summary>
    /// Request B12. It selects the record to delete by EDC type, transaction type, card type,
    /// record number, original reference, auth code and ECR reference, sent in that order.
    /// </summary>
    [ComVisible(true)]
    [Guid("0BCD134C-CC63-458E-944C-02CB2A562F66")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeleteTransactionReq : Request
    {
        private string _edcType;
        private string _transactionType;
        private string _cardType;
        private string _recordNumber;
        private string _origRefNum;
        private string _authCode;
        private string _ecrRefNum;

        #region Properties
        /// <summary>
        /// If transaction not match with selected Edc Type, reject the transaction
        /// </summary>
        public EdcType EdcType
        {
            // The code is looked up in Common.EdcType. A null (never set) or unknown code finds no
            // match and reads back as EdcType.Empty.
            get { return Common.ParseStringToEdcType(_edcType); }
            // The enum value is used as an index into Common.EdcType, so a value outside that
            // table throws IndexOutOfRangeException.
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }
        /// <summary>
        /// Transaction matching desired TransType will be in the search.
        /// Value can be Sale, Return, or Force
        /// </summary>
        public TransType TransactionType
        {
            // The lookup works the same way as for EdcType: an unset or unknown code reads back as
            // TransType.Empty.
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }
        /// <summary>
        /// Transaction matching desired CardType will be in the search
        /// Value can be Visa, Master, AMEX, Discover, Diners, JBC, HashCard,
        /// BancNet, STAR, NYCE, AFFN, PULSE, Payflex, Maestro, GiftCard,
        /// Electronic Benefits Transfer (EBT) - Food, EBT - Cash, LogoCard, or
        /// AmazonPay
        /// </summary>
        public CardType CardType
        {
            get { return Common.ParseStringToCardType(_cardType); }
            set { _cardType = Common.ParseCardTypeToString(value); }
        }
        /// <summary>
        /// Record number as given from a FIND Transaction. If set to a non-
        /// empty value, applications should consider this to be the primary
        /// “key” for this request
        /// Note: If used, other search criteria may be ignored.
        /// </summary>
        public string RecordNumber
        {
            get { return _recordNumber; }
            set { _recordNumber = value; }
        }
        /// <summary>
        /// The Original Reference Number (SN) of the original transaction
        /// being referenced (“key in”) to match for this deletion request
        /// </summary>
        public string OrigRefNum
        {
            get { return _origRefNum; }
            set { _origRefNum = value; }
        }
        /// <summary>
        /// The authorization code of the original transaction being referenced
        /// (“key in”) to match for this deletion request
        /// </summary>
        public string AuthCode
        {
            get { return _authCode; }
            set { _authCode = value; }
        }
        /// <summary>
        /// The POS-assigned unique reference ID (Merchant Reference Number)
        /// for this request/transaction
        /// </summary>
        public string EcrRefNum
        {
            get { return _ecrRefNum; }
            set { _ecrRefNum = value; }
        }
        #endregion

        /// <summary>
        /// Initial the DeleteTransactionReq parameter
        /// </summary>
        public DeleteTransactionReq()
        {
            // _edcType and _transactionType stay null here. String concatenation in Pack treats
            // null as empty, so those fields go out empty.
            _recordNumber = "";
            _origRefNum = "";
            _authCode = "";
            _ecrRefNum = "";
            _cardType = "";
        }
        /// <summary>
        /// Building the data compression method
        /// </summary>
        /// <returns>Byte data after compression</returns>
        internal byte[] Pack()
        {
            //Fields of Delete Transaction request
            string strSepSend = "";
            strSepSend += Convert.ToChar(Const.Common.STX); //Packet start
            strSepSend += "B12"; //Transaction code
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix field separator
            strSepSend += Const.Common.SPIVERSION_1_62; //Spi version
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            // Every field keeps its separator even when empty, so each value stays at a fixed
            // position in the message.
            strSepSend += _edcType;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _transactionType;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _cardType;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _recordNumber;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _origRefNum;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _authCode;
            strSepSend += Convert.ToChar(Const.Common.FS);//Fix the field separator
            strSepSend += _ecrRefNum;
            strSepSend += Convert.ToChar(Common.ETX);
            // Dropping the first character removes STX, so the LRC below covers the body from B12
            // through ETX.
            byte[] reqData = Encoding.GetEncoding("utf-8").GetBytes(strSepSend.Substring(1, strSepSend.Length - 1));

            byte lrc = Common.CreateLrc(reqData);
            // The packet is the body plus two bytes, with STX in front and the LRC at the end.
            byte[] packet = new byte[reqData.Length + 2];
            packet[0] = Const.Common.STX;
            Array.Copy(reqData, 0, packet, 1, reqData.Length);
            packet[reqData.Length + 1] = lrc;
            return packet;
        }
    }
}

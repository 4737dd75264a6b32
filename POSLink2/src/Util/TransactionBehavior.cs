/*
 * Collects the options that control how a transaction runs and renders them as one segment of
 * KEY=value pairs separated by the 0x1F unit separator. MakeTransactionBehavior checks each string
 * option in a fixed order and adds a pair only for the non-empty ones. It then appends a
 * DISTRANSPROMPTS pair built by the owned TransactionPromptBitmap and trims the trailing
 * separator. The string options are sent verbatim, with no validation of their contents. Callers
 * reach the prompt bitmap through the TransactionPromptBitmap property and edit it in place before
 * the segment is built.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 交易行为类
    /// </summary>
    [ComVisible(true)]
    [Guid("FE188668-BD2C-4C38-8617-0A6553E58D49")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TransactionBehavior
    {
        /// <summary>
        /// 签名获取方式
        /// </summary>
        private string _signatureCaptureFlag;

        /// <summary>
        /// 小费请求标记
        /// </summary>
        private string _tipRequestFlag;

        /// <summary>
        /// 是否把电子签名上传到主机
        /// </summary>
        private string _signatureUploadFlag;

        /// <summary>
        /// 是否返回各交易步骤的状态
        /// </summary>
        private string _statusReportFlag;

        /// <summary>
        /// 允许的卡类型
        /// </summary>
        private string _acceptedCardType;

        /// <summary>
        /// 是否显示Prompt
        /// </summary>
        private string _programPromptsFlag;

        /// <summary>
        /// 是否让用户签名
        /// </summary>
        private string _signatureAcquireFlag;

        /// <summary>
        /// 允许的录卡方式
        /// </summary>
        private string _entryMode;

        /// <summary>
        /// 是否小票打印
        /// </summary>
        private string _receiptPrintFlag;

        /// <summary>
        /// 授权参照码
        /// </summary>
        private string _cardPresentMode;

        /// <summary>
        /// 借记卡网络选择
        /// </summary>
        private string _debitNetwork;

        /// <summary>
        /// 规定交易中PINPAD的显示语言
        /// </summary>
        private string _userLanguage;

        /// <summary>
        /// 是否返回额外回复数据
        /// </summary>
        private string _addlRspDataFlag;

        /// <summary>
        /// 强制返回IssuerCardType项目
        /// </summary>
        private string _forceCC;

        /// <summary>
        /// 强制返回FsaResult项目
        /// </summary>
        private string _forceFsa;

        /// <summary>
        /// ForceDuplicate
        /// </summary>
        private string _forceDuplicate;

        /// <summary>
        /// 读卡器播放语音标志
        /// </summary>
        private string _accessibilityPinPad;

        /// <summary>
        /// 交易界面提示设置
        /// </summary>
        private TransactionPromptBitmap _transactionPromptBitmap;

        /// <summary>
        /// Every string option starts empty, so none is emitted until a caller sets it. The prompt
        /// bitmap starts as a new instance, so its pair is emitted even when nothing else is set.
        /// </summary>
        public TransactionBehavior()
        {
            _signatureCaptureFlag = "";

            _tipRequestFlag = "";

            _signatureUploadFlag = "";

            _statusReportFlag = "";

            _acceptedCardType = "";

            _programPromptsFlag = "";

            _signatureAcquireFlag = "";

            _entryMode = "";

            _receiptPrintFlag = "";

            _cardPresentMode = "";

            _debitNetwork = "";

            _userLanguage = "";

            _addlRspDataFlag = "";

            _forceCC = "";

            _forceFsa = "";

            _forceDuplicate = "";

            _accessibilityPinPad = "";

            // Because the instance is created here, callers can set flags through the
            // TransactionPromptBitmap property without constructing one first. Assigning null
            // through the setter is the only way to drop the DISTRANSPROMPTS pair.
            _transactionPromptBitmap = new TransactionPromptBitmap();
        }

        /// <summary>
        /// 完成交易行为
        /// </summary>
        /// <returns>交易行为</returns>
        internal string MakeTransactionBehavior()
        {
            // Example: with SignatureCaptureFlag "1" and everything else at its default, the
            // result is "SIGN=1", then 0x1F, then "DISTRANSPROMPTS=" followed by the bitmap's 32
            // characters.
            var strTransactionBehavior = "";

            //签名获取方式
            if (!string.IsNullOrEmpty(_signatureCaptureFlag))
            {
                // Keys are written in the order of these blocks. Each pair ends with the
                // separator, and the one left by the final pair is removed at the end.
                strTransactionBehavior += "SIGN=";
                strTransactionBehavior += _signatureCaptureFlag;
                strTransactionBehavior += "\x1f";
            }

            //小费请求标记
            if (!string.IsNullOrEmpty(_tipRequestFlag))
            {
                strTransactionBehavior += "TIPREQ=";
                strTransactionBehavior += _tipRequestFlag;
                strTransactionBehavior += "\x1f";
            }

            //是否把电子签名上传到主机
            if (!string.IsNullOrEmpty(_signatureUploadFlag))
            {
                strTransactionBehavior += "SIGNUPLOAD=";
                strTransactionBehavior += _signatureUploadFlag;
                strTransactionBehavior += "\x1f";
            }

            //是否返回各交易步骤的状态
            if (!string.IsNullOrEmpty(_statusReportFlag))
            {
                strTransactionBehavior += "REPORTSTATUS=";
                strTransactionBehavior += _statusReportFlag;
                strTransactionBehavior += "\x1f";
            }

            //允许的卡类型
            if (!string.IsNullOrEmpty(_acceptedCardType))
            {
                // The caller supplies this value already encoded; this method neither builds nor
                // checks it before sending.
                strTransactionBehavior += "CARDTYPEBITMAP=";
                strTransactionBehavior += _acceptedCardType;
                strTransactionBehavior += "\x1f";
            }

            //是否显示Prompt
            if (!string.IsNullOrEmpty(_programPromptsFlag))
            {
                strTransactionBehavior += "DISPROGPROMPTS=";
                strTransactionBehavior += _programPromptsFlag;
                strTransactionBehavior += "\x1f";
            }

            //是否让用户签名
            if (!string.IsNullOrEmpty(_signatureAcquireFlag))
            {
                strTransactionBehavior += "GETSIGN=";
                strTransactionBehavior += _signatureAcquireFlag;
                strTransactionBehavior += "\x1f";
            }

            //允许的录卡方式
            if (!string.IsNullOrEmpty(_entryMode))
            {
                // As with the card type value, the entry mode string is passed through unchanged
                // after the key.
                strTransactionBehavior += "ENTRYMODEBITMAP=";
                strTransactionBehavior += _entryMode;
                strTransactionBehavior += "\x1f";
            }

            //是否小票打印
            if (!string.IsNullOrEmpty(_receiptPrintFlag))
            {
                strTransactionBehavior += "RECEIPTPRINT=";
                strTransactionBehavior += _receiptPrintFlag;
                strTransactionBehavior += "\x1f";
            }

            //授权参照码
            if (!string.IsNullOrEmpty(_cardPresentMode))
            {
                strTransactionBehavior += "CPMODE=";
                strTransactionBehavior += _cardPresentMode;
                strTransactionBehavior += "\x1f";
            }

            //借记卡网络选择
            if (!string.IsNullOrEmpty(_debitNetwork))
            {
                strTransactionBehavior += "DEBITNETWORK=";
                strTransactionBehavior += _debitNetwork;
                strTransactionBehavior += "\x1f";
            }

            //规定交易中PINPAD的显示语言
            if (!string.IsNullOrEmpty(_userLanguage))
            {
                // A value set to an empty string is skipped just like an unset one, so there is no
                // way to send an empty USERLANGUAGE.
                strTransactionBehavior += "USERLANGUAGE=";
                strTransactionBehavior += _userLanguage;
                strTransactionBehavior += "\x1f";
            }

            //是否返回额外回复数据
            if (!string.IsNullOrEmpty(_addlRspDataFlag))
            {
                strTransactionBehavior += "ADDLRSPDATAREQUEST=";
                strTransactionBehavior += _addlRspDataFlag;
                strTransactionBehavior += "\x1f";
            }

            //强制返回IssuerCardType
            if (!string.IsNullOrEmpty(_forceCC))
            {
                strTransactionBehavior += "FORCECC=";
                strTransactionBehavior += _forceCC;
                strTransactionBehavior += "\x1f";
            }

            //强制返回FsaResult项目
            if (!string.IsNullOrEmpty(_forceFsa))
            {
                strTransactionBehavior += "FORCEFSA=";
                strTransactionBehavior += _forceFsa;
                strTransactionBehavior += "\x1f";
            }

            //PINPAD语音标志
            if (!string.IsNullOrEmpty(_accessibilityPinPad))
            {
                // This is the last string option written. Only the prompt bitmap pair can follow
                // it.
                strTransactionBehavior += "ACCESSIBILITYPINPAD=";
                strTransactionBehavior += _accessibilityPinPad;
                strTransactionBehavior += "\x1f";
            }

            // The bitmap is checked after every string option, so DISTRANSPROMPTS is always the
            // last key when present. It is skipped only when the property was set to null.
            if (_transactionPromptBitmap != null)
            {
                strTransactionBehavior += "DISTRANSPROMPTS=";
                // The bitmap is rendered fresh on each call, so flag changes made after an earlier
                // call are picked up.
                strTransactionBehavior += _transactionPromptBitmap.MakeTransactionPromptBitmap();
                strTransactionBehavior += "\x1f";
            }

            // With a bitmap present, the text always ends with a separator here. When the bitmap
            // is null and no option is set, the text is empty, fails EndsWith and is returned as
            // is.
            if (strTransactionBehavior.EndsWith("\x1f"))
            {
                strTransactionBehavior = strTransactionBehavior.Substring(0, strTransactionBehavior.Length - 1);
            }

            return strTransactionBehavior;
        }

        /// <summary>
        /// 签名获取方式
        /// </summary>
        public string SignatureCaptureFlag
        {
            get { return _signatureCaptureFlag; }
            set { _signatureCaptureFlag = value; }
        }

        /// <summary>
        /// 小费请求标记
        /// </summary>
        public string TipRequestFlag
        {
            get { return _tipRequestFlag; }
            set { _tipRequestFlag = value; }
        }

        /// <summary>
        /// 是否把电子签名上传到主机
        /// </summary>
        public string SignatureUploadFlag
        {
            get { return _signatureUploadFlag; }
            set { _signatureUploadFlag = value; }
        }

        /// <summary>
        /// 是否返回各交易步骤的状态
        /// </summary>
        public string StatusReportFlag
        {
            get { return _statusReportFlag; }
            set { _statusReportFlag = value; }
        }

        /// <summary>
        /// 允许的卡类型
        /// </summary>
        public string AcceptedCardType
        {
            get { return _acceptedCardType; }
            set { _acceptedCardType = value; }
        }

        /// <summary>
        /// 是否显示Prompt
        /// </summary>
        public string ProgramPromptsFlag
        {
            get { return _programPromptsFlag; }
            set { _programPromptsFlag = value; }
        }

        /// <summary>
        /// 是否让用户签名
        /// </summary>
        public string SignatureAcquireFlag
        {
            get { return _signatureAcquireFlag; }
            set { _signatureAcquireFlag = value; }
        }

        /// <summary>
        /// 允许的录卡方式
        /// </summary>
        public string EntryMode
        {
            get { return _entryMode; }
            // Stored verbatim; MakeTransactionBehavior sends it under the ENTRYMODEBITMAP key.
            set { _entryMode = value; }
        }

        /// <summary>
        /// 是否小票打印
        /// </summary>
        public string ReceiptPrintFlag
        {
            get { return _receiptPrintFlag; }
            set { _receiptPrintFlag = value; }
        }

        /// <summary>
        /// 授权参照码
        /// </summary>
        public string CardPresentMode
        {
            get { return _cardPresentMode; }
            set { _cardPresentMode = value; }
        }

        /// <summary>
        /// 借记卡网络选择
        /// </summary>
        public string DebitNetwork
        {
            get { return _debitNetwork; }
            set { _debitNetwork = value; }
        }

        /// <summary>
        /// 规定交易中PINPAD的显示语言
        /// </summary>
        public string UserLanguage
        {
            get { return _userLanguage; }
            set { _userLanguage = value; }
        }

        /// <summary>
        /// 是否返回额外回复数据
        /// </summary>
        public string AddlRspDataFlag
        {
            get { return _addlRspDataFlag; }
            set { _addlRspDataFlag = value; }
        }

        /// <summary>
        /// 强制返回IssuerCardType项目
        /// </summary>
        public string ForceCC
        {
            get { return _forceCC; }
            set { _forceCC = value; }
        }

        /// <summary>
        /// 强制返回FsaResult项目
        /// </summary>
        public string ForceFsa
        {
            get { return _forceFsa; }
            set { _forceFsa = value; }
        }

        /// <summary>
        /// ForceDuplicate
        /// </summary>
        public string ForceDuplicate
        {
            get { return _forceDuplicate; }
            set { _forceDuplicate = value; }
        }

        /// <summary>
        /// 读卡器播放语音标志
        /// </summary>
        public string AccessibilityPinPad
        {
            get { return _accessibilityPinPad; }
            // Sent under the ACCESSIBILITYPINPAD key whenever the value is non-empty.
            set { _accessibilityPinPad = value; }
        }

        /// <summary>
        /// 交易界面提示设置
        /// </summary>
        public TransactionPromptBitmap TransactionPromptBitmap
        {
            // Returns the live instance, so changes made through the returned object change what
            // MakeTransactionBehavior emits. The setter replaces the instance and accepts null.
            get { return _transactionPromptBitmap; }
            set { _transactionPromptBitmap = value; }
        }
    }
}

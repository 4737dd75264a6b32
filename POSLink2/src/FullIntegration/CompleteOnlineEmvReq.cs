using POSLink2.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace POSLink2.FullIntegration
{
    /// <summary>
    /// Complete online EMV
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("25C7411F-16E7-4030-9E72-B8F1BD1597C3")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class CompleteOnlineEmvReq : Request
    {
        private string _onlineAuthorizationResult;
        private string _responseCode;
        private string _authorizationCode;
        private string _issuerAuthenticationData;
        private string _issuerScript1;
        private string _issuerScript2;
        private string _tagList;
        private string _continuousScreen;
        #region "Properties"
        /// <summary>
        /// Online authorization result (0 = Decline, 1 = Accept)
        /// </summary>
        public string OnlineAuthorizationResult { get => _onlineAuthorizationResult; set => _onlineAuthorizationResult = value; }
        /// <summary>
        /// Actual response code from host. ISO-8859-1String, Same format as DE 39 in ISO 8583 specifications
        /// </summary>
        public string ResponseCode { get => _responseCode; set => _responseCode = value; }
        /// <summary>
        /// Authorization Code. ISO-8859-1String, Maximum Length: 6 (the length could be smaller when the tag 0x8A length is smaller than 6)
        /// </summary>
        public string AuthorizationCode { get => _authorizationCode; set => _authorizationCode = value; }
        /// <summary>
        /// Issuer Authorization Data, Issuer Authorization Code, Maximum Length: 16. Same as TAG 91 in EMV ‘96 Data Element Dictionary. Empty if host ARC is rejected.
        /// </summary>
        public string IssuerAuthenticationData { get => _issuerAuthenticationData; set => _issuerAuthenticationData = value; }
        /// <summary>
        /// TAG 71 or 72, EMV ‘96 data element dictionary format, 2 ASCII characters of TAG + 2 ASCII characters of length N + N * 2 ASCII characters of a binary value. "1V[TAG(2byte)][Length(2byte)][binary Value(Lengthbytes)]"
        /// </summary>
        public string IssuerScript1 { get => _issuerScript1; set => _issuerScript1 = value; }
        /// <summary>
        /// TAG 71 or 72, EMV ‘96 data element dictionary format, 2 ASCII characters of TAG + 2 ASCII characters of length N + N * 2 ASCII characters of a binary value. "1V[TAG(2byte)][Length(2byte)][binary Value(Lengthbytes)]"
        /// </summary>
        public string IssuerScript2 { get => _issuerScript2; set => _issuerScript2 = value; }
        /// <summary>
        /// The EMV TLV data object to be collected from the card and sent to POS. The format is TAG1TAG2TAG3TAG4…TAGn. For example: “”5F2A9A9B8407”
        /// </summary>
        public string TagList { get => _tagList; set => _tagList = value; }
        /// <summary>
        /// Flag to put terminal still on transaction screen after an EMV transaction is completed. Y = Yes, keep terminal on transaction screen, N (default) = No, terminal to idle screen. Empty string refers to N for Backward Compatibility.
        /// </summary>
        public string ContinuousScreen { get => _continuousScreen; set => _continuousScreen = value; }
        #endregion

        /// <summary>
        /// All fields default to empty strings, so unset values go out as empty fields rather than
        /// being left out.
        /// </summary>
        public CompleteOnlineEmvReq()
        {
            _onlineAuthorizationResult = "";
            _responseCode = "";
            _authorizationCode = "";
            _issuerAuthenticationData = "";
            _issuerScript1 = "";
            _issuerScript2 = "";
            _tagList = "";
            _continuousScreen = "";
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <returns></returns>
        internal byte[] Pack()
        {
            // The order is A42, version, authorization result, response code, auth code, issuer
            // authentication data, two issuer scripts, tag list, an empty slot, then continuous
            // screen.
            string strMsg = "";

            strMsg += '\u0002';

            strMsg += "A42";
            strMsg += '\u001C';
            strMsg += "1.62";
            strMsg += '\u001C';
            strMsg += _onlineAuthorizationResult;
            strMsg += '\u001C';
            strMsg += _responseCode;
            strMsg += '\u001C';
            // Values are not validated here; for example, an AuthorizationCode longer than 6
            // characters is sent exactly as given.
            strMsg += _authorizationCode;
            strMsg += '\u001C';
            strMsg += _issuerAuthenticationData;
            strMsg += '\u001C';
            strMsg += _issuerScript1;
            strMsg += '\u001C';
            strMsg += _issuerScript2;
            strMsg += '\u001C';
            strMsg += _tagList;
            // The second separator leaves an empty field before ContinuousScreen. Removing it
            // would move the flag into that slot.
            strMsg += '\u001C';
            strMsg += '\u001C';
            strMsg += _continuousScreen;
            strMsg += '\u0003';
            byte[] lrcbuf = Encoding.GetEncoding("utf-8").GetBytes(strMsg.Substring(1, strMsg.Length - 1));

            byte lrc = Common.CreateLrc(lrcbuf);

            // The packet length is body plus 2, with 0x02 first and the LRC last.
            byte[] bufArray = new byte[lrcbuf.Length + 2];
            bufArray[0] = 0x02;
            Array.Copy(lrcbuf, 0, bufArray, 1, lrcbuf.Length);
            bufArray[lrcbuf.Length + 1] = lrc;
            return bufArray;
        }
    }
}

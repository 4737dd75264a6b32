using System;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Manage
{
    /// <summary>
    /// GoogleSmartTap: Google SmartTap field implementation .
    /// </summary>
    [ComVisible(true)]
    [Guid("ECBC4C9A-CC35-4B7F-9142-EE331B5E1079")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GoogleSmartTap : VasSpecificData
    {
        /// <summary>
        /// Google Smart Tap Capabilities - Required field with default value
        /// </summary>
        private string _googleSmartTapCap;
        public string GoogleSmartTapCap
        {
            get { return _googleSmartTapCap; }
            set { _googleSmartTapCap = value;}
        }

        /// <summary>
        /// Collect Id - Required field with default value
        /// </summary>
        private string _collectId;
        public string CollectId
        {
            get { return _collectId; }
            set { _collectId = value; }
        }

        /// <summary>
        /// Store Local Id - Required field with default value
        /// </summary>
        private string _storeLocalId;
        public string StoreLocalId
        {
            get { return _storeLocalId; }
            set { _storeLocalId = value; }
        }

        /// <summary>
        /// Terminal Id - Required field with default value
        /// </summary>
        private string _terminalId;
        public string TerminalId
        {
            get { return _terminalId; }
            set { _terminalId = value; }
        }

        /// <summary>
        /// Merchant Name - Required field with default value
        /// </summary>
        private string _merchantName;
        public string MerchantName
        {
            get { return _merchantName; }
            set { _merchantName = value; }
        }

        /// <summary>
        /// Merchant Category - Required field with default value
        /// </summary>
        private string _merchantCategory;
        public string MerchantCategory
        {
            get { return _merchantCategory; }
            set { _merchantCategory = value; }
        }

        /// <summary>
        /// Service Type - Required field with default value
        /// </summary>
        private string _serviceType;
        public string ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; }
        }

        /// <summary>
        /// Security - Required field with default value
        /// </summary>
        private string _security;
        public string Security
        {
            get { return _security; }
            set { _security = value; }
        }
        /// <summary>
        /// End Tap - Required field with default value
        /// </summary>
        private string _endTap;
        public string EndTap
        {
            get { return _endTap; }
            set { _endTap = value; }
        }

        /// <summary>
        /// Ose To Ppse - Required field with default value
        /// </summary>
        private string _oseToPpse;
        public string OseToPpse
        {
            get { return _oseToPpse; }
            set { _oseToPpse = value; }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoogleSmartTap()
        {
            // Every field starts as "" so an untouched object still yields all ten positions
            // instead of relying on null concatenation.
            _googleSmartTapCap = "";
            _collectId = "";
            _storeLocalId = "";
            _terminalId = "";
            _merchantName = "";
            _merchantCategory = "";
            _serviceType = "";
            _security = "";
            _endTap = "";
            _oseToPpse = "";
        }

        /// <summary>
        /// Joins the ten fields with \x1F (ASCII unit separator) in the fixed order below. Fields
        /// are placed by position, so reordering or dropping a line moves every later value into
        /// the wrong slot. A null property adds nothing, the same as "".
        /// </summary>
        internal string MakeGoogleSmartTap()
        {
            string value = "";

            // Example: only GoogleSmartTapCap "1" and CollectId "2" set gives "1\x1F2" followed by
            // eight more \x1F before the cleanup call below.
            value += GoogleSmartTapCap;

            // Field values must not themselves contain \x1F, or the positions after them shift by
            // one.
            value += "\x1F";

           value += CollectId;

            value += "\x1F";
            
            value += StoreLocalId;

            value += "\x1F";
            
            value += TerminalId;

            value += "\x1F";

            value += MerchantName;

            value += "\x1F";

            value += MerchantCategory;

            value += "\x1F";

            value += ServiceType;

            value += "\x1F";
                    
            value += Security;

            value += "\x1F";

            value += EndTap;

            value += "\x1F";

            value += OseToPpse;

            string sep = "";
            sep += "\x1F";

            // Cleanup runs with \x1F only, the single separator this method writes.
            value = Common.RemoveUslessSeparator(value, sep);

            return value;
        }
    }
}

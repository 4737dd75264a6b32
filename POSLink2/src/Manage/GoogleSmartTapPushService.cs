/*
 * Holds Google Smart Tap push-service settings and turns them into one string for a request.
 * MakeVasPushData joins seven top-level parts with the unit separator 0x1F. Three of those parts
 * come from the ServiceUsage, ServiceUpdate and NewService arrays, each built by its own Make
 * method. Inside those lists, each item joins its fields with 0x1E and ends with 0x1D. Each
 * level's string goes through Common.RemoveUslessSeparator with that level's separator before it
 * is returned.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary>
    /// GoogleSmartTapPushService: Google SmartTap Push Service field implementation .
    /// </summary>
    [ComVisible(true)]
    [Guid("8E9EC479-FBF4-4B0F-A05B-BAC500B3B8D7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GoogleSmartTapPushService
    {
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
        /// Service Usage
        /// </summary>
        private ServiceUsage[] _serviceUsage;
        /// <summary>
        /// Null or empty means no usage entries, so MakeServiceUsage contributes an empty part;
        /// null elements inside the array are skipped.
        /// </summary>
        public ServiceUsage[] ServiceUsage
        {
            get { return _serviceUsage; }
            set { _serviceUsage = value; }
        }

        /// <summary>
        /// Service Update
        /// </summary>
        private ServiceUpdate[] _serviceUpdate;
        public ServiceUpdate[] ServiceUpdate
        {
            get { return _serviceUpdate; }
            set { _serviceUpdate = value; }
        }

        /// <summary>
        /// New Service
        /// </summary>
        private NewService[] _newService;
        public NewService[] NewService
        {
            get { return _newService; }
            set { _newService = value; }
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
        /// Constructor.
        /// </summary>
        public GoogleSmartTapPushService()
        {
            // Strings start empty and the three arrays start null, so an untouched object still
            // packs as seven empty parts, because every Make method checks for null first.
            _security = "";
            _googleSmartTapCap = "";
            _collectId = "";
            _serviceUsage = null;
            _serviceUpdate = null;
            _newService = null;
            _endTap = "";
        }
        /// <summary>
        /// The part order is fixed: Security, capabilities, collect id, usage list, update list,
        /// new-service list, end tap. Security comes first here, while
        /// GoogleSmartTap.MakeGoogleSmartTap puts it eighth, so the two layouts are not
        /// interchangeable.
        /// </summary>
        internal string MakeVasPushData()
        {
            string value = "";

            value += Security;

            value += "\x1F";

            value += GoogleSmartTapCap;

            value += "\x1F";

            value += CollectId;

            value += "\x1F";

            value += MakeServiceUsage();

            value += "\x1F";

            value += MakeServiceUpdate();

            value += "\x1F";

            value += MakeNewService();

            value += "\x1F";

            value += EndTap;

            string sep = "";
            sep += "\x1F";

            // Example: with Security "1" and everything else empty, value is "1" followed by six
            // 0x1F before this call, and the call's result is what the method returns.
            value = Common.RemoveUslessSeparator(value, sep);

            return value;
        }

        /// <summary>
        /// Contain Service Usage
        /// </summary>
        internal string MakeServiceUsage()
        {
            string value = "";

            // A null or zero-length array returns "" at once, before any separator cleanup runs.
            if ((this.ServiceUsage == null) || (this.ServiceUsage.Length == 0))
            {
                return value;
            }
            for (int i = 0; i < this.ServiceUsage.Length; i++)
            {
                // Null slots are skipped. An array of three with the middle one null yields two
                // entries, each already ending in 0x1D from ServiceUsage.MakeServiceUsage.
                if (this.ServiceUsage[i] != null)
                {
                    value += this.ServiceUsage[i].MakeServiceUsage();
                }

            }

            string sep = "";
            sep += "\x1D";

            // Cleanup here uses the group separator 0x1D, the one that divides entries, not the
            // 0x1F used one level up.
            value = Common.RemoveUslessSeparator(value, sep);


            return value;
        }

        /// <summary>
        /// Contain Service Update
        /// </summary>
        internal string MakeServiceUpdate()
        {
            string value = "";

            if ((this.ServiceUpdate == null) || (this.ServiceUpdate.Length == 0))
            {
                return value;
            }
            for (int i = 0; i < this.ServiceUpdate.Length; i++)
            {
                if (this.ServiceUpdate[i] != null)
                {
                    // Same pattern as MakeServiceUsage: null entries are skipped, and each
                    // ServiceUpdate ends its own text with 0x1D.
                    value += this.ServiceUpdate[i].MakeServiceUpdate();
                }

            }

            string sep = "";
            sep += "\x1D";

            value = Common.RemoveUslessSeparator(value, sep);


            return value;
        }

        /// <summary>
        /// Contain New Service
        /// </summary>
        internal string MakeNewService()
        {
            string value = "";

            if ((this.NewService == null) || (this.NewService.Length == 0))
            {
                return value;
            }
            for (int i = 0; i < this.NewService.Length; i++)
            {
                if (this.NewService[i] != null)
                {
                    // Same pattern again: each NewService ends its text with 0x1D, and the list is
                    // cleaned with 0x1D.
                    value += this.NewService[i].MakeNewService();
                }

            }

            string sep = "";
            sep += "\x1D";

            value = Common.RemoveUslessSeparator(value, sep);


            return value;
        }
    }
}

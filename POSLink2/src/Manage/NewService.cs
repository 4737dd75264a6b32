using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary>
    /// NewService: New Service field implementation .
    /// </summary>
    [ComVisible(true)]
    [Guid("AC8AA104-5B7E-4501-B102-C4A2F35A71D9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class NewService
    {
        /// <summary>
        /// Service Type - Required field with default value
        /// </summary>
        private string _type;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Title - Required field with default value
        /// </summary>
        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Url - Required field with default value
        /// </summary>
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NewService()
        {
            _type = "";
            _title = "";
            _url = "";
        }
        /// <summary>
        /// Joins Type, Title and Url with \x1E (record separator), runs them through the cleanup
        /// call, and only then appends \x1D. The parent list depends on that trailing \x1D to tell
        /// entries apart, and adding it after the call keeps it out of that call's input.
        /// </summary>
        internal string MakeNewService()
        {
            string value = "";

            value += Type;

            value += "\x1E";

            value += Title;

            value += "\x1E";

            // Url is last, so a \x1E inside an earlier field would push it out of place.
            value += Url;

            string sep = "";
            sep += "\x1E";

            value = Common.RemoveUslessSeparator(value, sep);
            value += "\x1D";

            return value;
        }

    }
}

using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary>
    /// ServiceUpdate: Service Update field implementation .
    /// </summary>

    [ComVisible(true)]
    [Guid("926618F7-2C10-4804-8876-1D9D8C1A3AB0")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ServiceUpdate
    {
        /// <summary>
        /// Update Id - Required field with default value
        /// </summary>
        private string _updateId;
        public string UpdateId
        {
            get { return _updateId; }
            set { _updateId = value; }
        }

        /// <summary>
        /// Update Operation - Required field with default value
        /// </summary>
        private string _updateOperation;
        public string UpdateOperation
        {
            get { return _updateOperation; }
            set { _updateOperation = value; }
        }

        /// <summary>
        /// Update Payload - Required field with default value
        /// </summary>
        private string _updatePayload;
        public string UpdatePayload
        {
            get { return _updatePayload; }
            set { _updatePayload = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServiceUpdate()
        {
            _updateId = "";
            _updateOperation = "";
            _updatePayload = "";
        }
        /// <summary>
        /// Joins UpdateId, UpdateOperation and UpdatePayload with \x1E, runs the cleanup call, then
        /// appends \x1D as the entry terminator the parent list relies on.
        /// </summary>
        internal string MakeServiceUpdate()
        {
            string value = "";

            // Example: UpdateId "7" with the other two empty gives "7\x1E\x1E" before the cleanup
            // call, then \x1D is added to its result.
            value += UpdateId;

            value += "\x1E";

            value += UpdateOperation;

            value += "\x1E";

            // UpdatePayload must not contain \x1E, \x1D or \x1F, since each is a separator at some
            // level of the push data.
            value += UpdatePayload;

            string sep = "";
            sep += "\x1E";

            value = Common.RemoveUslessSeparator(value, sep);
            value += "\x1D";

            return value;
        }
    }
}

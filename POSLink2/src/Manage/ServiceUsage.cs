using System;
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary>
    /// ServiceUsage: Service Usage field implementation .
    /// </summary>
    [ComVisible(true)]
    [Guid("2FD9302B-8F53-4DA2-9D04-8859D6FD094E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ServiceUsage
    {
        /// <summary>
        /// Usage Id - Required field with default value
        /// </summary>
        private string _usageId;
        public string UsageId
        {
            get { return _usageId; }
            set { _usageId = value; }
        }

        /// <summary>
        /// State - Required field with default value
        /// </summary>
        private string _state;
        public string State
        {
            get { return _state; }
            set { _state = value; }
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
        /// Describe - Required field with default value
        /// </summary>
        private string _describe;
        public string Describe
        {
            get { return _describe; }
            set { _describe = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServiceUsage()
        {
            // All four start as "" so an unset field still occupies its position.
            _usageId = "";
            _state = "";
            _title = "";
            _describe = "";

        }
        /// <summary>
        /// Joins the four usage fields with \x1E, runs the cleanup call, then appends \x1D so the
        /// parent list can concatenate entries directly.
        /// </summary>
        internal string MakeServiceUsage()
        {
            string value = "";

            // Example: UsageId "u1" and Title "t" with State and Describe empty give
            // "u1\x1E\x1Et\x1E" before the cleanup call.
            value += UsageId;

            value += "\x1E";

            value += State;

            value += "\x1E";

            value += Title;

            value += "\x1E";

            value += Describe;

            string sep = "";
            sep += "\x1E";

            // The \x1D terminator is added only after this call, so the call sees \x1E as its only
            // separator.
            value = Common.RemoveUslessSeparator(value, sep);
            value += "\x1D";

            return value;
        }

    }
}

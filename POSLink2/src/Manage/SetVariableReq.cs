/*
 * Builds the framed set-variable request. Callers fill the EDC type, up to five name/value pairs
 * and multi-merchant data; Pack joins them with FS separators after the fixed command code and
 * version, appends the additional-info field built by MakeAdditionalInfo, and wraps the result
 * with STX, ETX and an LRC byte. The constructor sets every name and value to empty and creates a
 * MultiMerchant, so unused pairs go out as empty fields.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary> Set Variable </summary>
    [ComVisible(true)]
    [Guid("0DDAE333-D9D0-4E18-9827-086BE6490486")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SetVariableReq : Request
    {
        /// <summary>
        /// EDC Type
        /// </summary>
        public Const.EdcType EdcType
        {
            // Conversion runs on each get and set through Common helpers; the stored form is the
            // string that goes into the frame.
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        /// <summary>
        /// Variable Name
        /// </summary>
        public string VariableName1
        {
            get { return _variableName1; }
            set { _variableName1 = value; }
        }

        /// <summary>
        /// Variable Value
        /// </summary>
        public string VariableValue1
        {
            get { return _variableValue1; }
            set { _variableValue1 = value; }
        }

        /// <summary>
        /// Variable Name
        /// </summary>
        public string VariableName2
        {
            get { return _variableName2; }
            set { _variableName2 = value; }
        }

        /// <summary>
        /// Variable Value
        /// </summary>
        public string VariableValue2
        {
            get { return _variableValue2; }
            set { _variableValue2 = value; }
        }

        /// <summary>
        /// Variable Name
        /// </summary>
        public string VariableName3
        {
            get { return _variableName3; }
            set { _variableName3 = value; }
        }

        /// <summary>
        /// Variable Value
        /// </summary>
        public string VariableValue3
        {
            get { return _variableValue3; }
            set { _variableValue3 = value; }
        }

        /// <summary>
        /// Variable Name
        /// </summary>
        public string VariableName4
        {
            get { return _variableName4; }
            set { _variableName4 = value; }
        }

        /// <summary>
        /// Variable Value
        /// </summary>
        public string VariableValue4
        {
            get { return _variableValue4; }
            set { _variableValue4 = value; }
        }

        /// <summary>
        /// Variable Name
        /// </summary>
        public string VariableName5
        {
            get { return _variableName5; }
            set { _variableName5 = value; }
        }

        /// <summary>
        /// Variable Value
        /// </summary>
        public string VariableValue5
        {
            get { return _variableValue5; }
            set { _variableValue5 = value; }
        }

        /// <summary>
        /// Multi-Merchant
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// The constructor leaves this null until EdcType is assigned; Pack then adds nothing for
        /// it, because concatenating null appends no characters.
        /// </summary>
        private string _edcType;
        private string _variableName1;
        private string _variableValue1;
        private string _variableName2;
        private string _variableValue2;
        private string _variableName3;
        private string _variableValue3;
        private string _variableName4;
        private string _variableValue4;
        private string _variableName5;
        private string _variableValue5;
        /// <summary>
        /// When null, MakeAdditionalInfo skips the multi-merchant part.
        /// </summary>
        private MultiMerchant _multiMerchant;
        /// <summary></summary>
        public SetVariableReq()
        {
            _variableName1 = "";
            _variableValue1 = "";
            _variableName2 = "";
            _variableValue2 = "";
            _variableName3 = "";
            _variableValue3 = "";
            _variableName4 = "";
            _variableValue4 = "";
            _variableName5 = "";
            _variableValue5 = "";
            _multiMerchant = new MultiMerchant();
        }

        /// <summary>
        /// Field order is command, version, EDC type, name1, value1 through name5, value5, then
        /// additional info followed directly by ETX with no FS before it.
        /// </summary>
        internal byte[] Pack()
        {
            string message = "";
            message += "\u0002";
            message += "A04";
            message += "\u001C";
            message += "1.62";
            message += "\u001C";
            message += _edcType;
            message += "\u001C";
            message += _variableName1;
            message += "\u001C";
            message += _variableValue1;
            message += "\u001C";
            message += _variableName2;
            message += "\u001C";
            message += _variableValue2;
            message += "\u001C";
            message += _variableName3;
            message += "\u001C";
            message += _variableValue3;
            message += "\u001C";
            message += _variableName4;
            message += "\u001C";
            message += _variableValue4;
            message += "\u001C";
            message += _variableName5;
            message += "\u001C";
            message += _variableValue5;
            message += "\u001C";
            message += MakeAdditionalInfo();
            message += "\u0003";

            // The leading STX character is dropped before encoding, so the LRC covers the command
            // through ETX but not STX. Lengths are UTF-8 byte counts, so a non-ASCII character in
            // a value adds more than one byte.
            byte[] encodedString = System.Text.Encoding.GetEncoding("utf-8").GetBytes(message.Substring(1, message.Length - 1));
            byte lrc = Common.CreateLrc(encodedString);
            // Two extra bytes hold STX at index 0 and the LRC at the end; a 40-byte body gives a
            // 42-byte buffer with the LRC at index 41.
            byte[] buffer = new byte[encodedString.Length + 2];
            buffer[0] = 2;
            Array.Copy(encodedString, 0, buffer, 1, encodedString.Length);
            buffer[encodedString.Length + 1] = lrc;
            return buffer;
        }

        /// <summary>
        /// Builds the last frame field from the multi-merchant text followed by a US separator
        /// (0x1F), then passes that text and the US separator to Common.RemoveUslessSeparator and
        /// returns its result; with no multi-merchant object it starts from an empty string.
        /// </summary>
        private string MakeAdditionalInfo()
        {
            string info = "";
            if (_multiMerchant != null)
            {
                info += _multiMerchant.MakeMultiMerchant();
                info += "\u001F";
            }
            string searchString = "";
            searchString += "\u001F";
            info = Common.RemoveUslessSeparator(info, searchString);
            return info;
        }
    }
}

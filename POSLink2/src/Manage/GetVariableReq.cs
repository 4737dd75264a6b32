using System;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;
namespace POSLink2.Manage
{
    /// <summary>
    /// GetVariableReq: Get Variable(A02) request implementation.
    /// </summary>
    [ComVisible(true)]
    [Guid("2D49CED4-FC02-46C3-ABBA-D6E1CEDE9993")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetVariableReq : global::POSLink2.Request
    {

        /// <summary>
        /// EdcType - Required field
        /// </summary>
        private String _edcType;
        /// <summary>
        /// _edcType gets no constructor value. Until EdcType is set, the null field appends nothing
        /// and the EDC type slot is sent empty.
        /// </summary>
        public EdcType EdcType
        {
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        /// <summary>
        /// VariableName1 - Required field with default value
        /// </summary>
        private String _variableName1;
        public String VariableName1
        {
            get { return _variableName1; }
            set { _variableName1 = value; }
        }

        /// <summary>
        /// VariableName2 - Required field with default value
        /// </summary>
        private String _variableName2;
        public String VariableName2
        {
            get { return _variableName2; }
            set { _variableName2 = value; }
        }

        /// <summary>
        /// VariableName3 - Required field with default value
        /// </summary>
        private String _variableName3;
        public String VariableName3
        {
            get { return _variableName3; }
            set { _variableName3 = value; }
        }
        private String _variableName4;
        public String VariableName4
        {
            get { return _variableName4; }
            set { _variableName4 = value; }
        }

        /// <summary>
        /// VariableName5 - Required field with default value
        /// </summary>
        private String _variableName5;
        public String VariableName5
        {
            get { return _variableName5; }
            set { _variableName5 = value; }
        }

        /// <summary>
        /// MultiMerchant - Optional field
        /// </summary>
        private MultiMerchant _multiMerchant;
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GetVariableReq()
        {
            _variableName1 = "";
            _variableName2 = "";
            _variableName3 = "";
            _variableName4 = "";
            _variableName5 = "";
            // A MultiMerchant is created up front so additional info has content to build from. If
            // a caller sets the property to null, that field is sent empty.
            _multiMerchant = new MultiMerchant();
        }

        /// <summary>
        /// Field order is fixed: EDC type, five variable names, then additional info, each preceded
        /// by FS. Unused names still emit their FS so later positions don't shift.
        /// </summary>
        internal Byte[] Pack()
        {
            String request = "";


            //STX = charcter 0x02
            request += "\x02";



            //[Command] DataType: dataStr
            //Value :A02
            request += "A02";

            // Field Separator FS = 0x1C
            request += "\x1C";

            //[Version] DataType: dataStr
            request += "1.62";

            //FS
            request += "\x1C";

            //EdcType
            request += _edcType;

            //FS
            request += "\x1C";

            //Variable Name1
            request += _variableName1;

            //FS
            request += "\x1C";

            //Variable Name2
            request += _variableName2;

            //FS
            request += "\x1C";

            //Variable Name3
            request += _variableName3;

            //FS
            request += "\x1C";

            //Variable Name4
            request += _variableName4;

            //FS
            request += "\x1C";

            //Variable Name5
            request += _variableName5;

            //FS
            request += "\x1C";
            // Additional information
            request += MakeAdditionalInfo();

            //ETX = character 0x03
            request += "\x03";


            byte[] dataBytes;
            byte lrc;
            byte[] msg;

            
            // The frame is sized on the UTF-8 byte count, not on the string length, so multi-byte
            // characters in variable names are counted correctly.
            dataBytes = System.Text.Encoding.GetEncoding("utf-8").GetBytes(request.Substring(1, request.Length - 1));
            
            //ETX must be included.
            //STX must be excluded.
            lrc = Common.CreateLrc(dataBytes);

            //First index is for STX=0x02 
            msg = new Byte[dataBytes.Length + 2]; 

            msg[0] = 0x02;
            System.Array.Copy(dataBytes, 0, msg, 1, dataBytes.Length);

            //last index = LRC
            msg[dataBytes.Length + 1] = lrc;


            return msg;
        }

        /// <summary>
        /// Builds the additional-info field. The MultiMerchant text is followed by a US (0x1F)
        /// separator, and the result then goes through Common.RemoveUslessSeparator with US as the
        /// separator.
        /// </summary>
        private String MakeAdditionalInfo()
        {
            String value = "";
            // A null MultiMerchant contributes nothing, so the field stays an empty string.
            if (_multiMerchant != null)
            {
                value += _multiMerchant.MakeMultiMerchant();
                value += "\x1F";
            }

            string sep = "";
            sep += "\x1F";

            value = Common.RemoveUslessSeparator(value, sep);

            return value;
        }


    }
}

/*
 * Builds the framed VAS set-merchant-parameters request from a program code, a mode and optional
 * program-specific data. Pack puts command, version, program and mode in FS-separated fields, adds
 * the text from MakeVasSpecificData, and frames the whole with STX, ETX and an LRC byte.
 * VasSpecificData is an empty abstract base, and the concrete data type is chosen by matching its
 * ToString text against the program code.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary> VAS Set Merchant Parameters </summary>
    [ComVisible(true)]
    [Guid("C485F9F4-24B9-4D3F-85E5-0F421543674D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class VasSetMerchantParametersReq : Request
    {
        /// <summary> M: VAS program: Apple pay/ Google Smart Tap </summary>
        public string VasProgram
        {
            get { return _vasProgram; }
            set { _vasProgram = value; }
        }

        /// <summary> M: VAS mode: VAS Tran / Push (HLR) / Push (Static) </summary>
        public string VasMode
        {
            get { return _vasMode; }
            set { _vasMode = value; }
        }

        /// <summary> VAS specific data </summary>
        public VasSpecificData VasSpecificData
        {
            get { return _vasSpecificData; }
            set { _vasSpecificData = value; }
        }

        private string _vasProgram;
        private string _vasMode;
        /// <summary>
        /// The constructor does not set this, so it stays null unless the caller assigns it, and
        /// the specific-data field is then empty.
        /// </summary>
        private VasSpecificData _vasSpecificData;
        /// <summary></summary>
        public VasSetMerchantParametersReq()
        {
            _vasProgram = "";
            _vasMode = "";
        }

        internal byte[] Pack()
        {
            string message = "";
            message += "\u0002";
            message += "A72";
            message += "\u001C";
            message += "1.62";
            message += "\u001C";
            message += _vasProgram;
            message += "\u001C";
            message += _vasMode;
            message += "\u001C";
            message += MakeVasSpecificData();
            message += "\u0003";

            byte[] encodedString = System.Text.Encoding.GetEncoding("utf-8").GetBytes(message.Substring(1, message.Length - 1));
            byte lrc = Common.CreateLrc(encodedString);
            byte[] buffer = new byte[encodedString.Length + 2];
            buffer[0] = 2;
            Array.Copy(encodedString, 0, buffer, 1, encodedString.Length);
            buffer[encodedString.Length + 1] = lrc;
            return buffer;
        }

        internal String MakeVasSpecificData()
        {
            string specificData = "";
            if (_vasSpecificData == null)
            {
                return "";
            }

            // Matching uses ToString, which for a type that does not override it returns the full
            // type name. Only program "1" with ApplePayVas and program "2" with GoogleSmartTap
            // produce data; any other pairing, such as program "1" with GoogleSmartTap, leaves the
            // field empty.
            if(VasProgram == "1" && _vasSpecificData.ToString() == "POSLink2.Manage.ApplePayVas")
            {
                specificData = ((ApplePayVas)(object)_vasSpecificData).MakeApplePayVas();
            }

            if (VasProgram == "2" && _vasSpecificData.ToString() == "POSLink2.Manage.GoogleSmartTap")
            {
                specificData = ((GoogleSmartTap)(object)_vasSpecificData).MakeGoogleSmartTap();
            }

            return specificData;
        }
    }

    /// <summary> VAS Specific Data </summary>
    public abstract class VasSpecificData
    {
    }

}

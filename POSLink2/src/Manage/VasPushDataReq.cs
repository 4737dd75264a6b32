/*
 * Builds the framed VAS push-data request. The constructor fixes the internal program code at "2";
 * the caller sets the VAS mode and fills the GoogleSmartTapPushService object, whose
 * MakeVasPushData output becomes the last field. Pack joins command, version, program, mode and
 * that field with FS and wraps them in STX, ETX and an LRC byte.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary> VAS Push Data </summary>
    [ComVisible(true)]
    [Guid("435B4156-CCD3-42E9-82FF-BBA7FABCAE10")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class VasPushDataReq : Request
    {
        /// <summary> M: VAS mode: PUSH(HLR)/ PUSH (Static) </summary>
        public string VasMode
        {
            get { return _vasMode; }
            set { _vasMode = value; }
        }

        /// <summary> Object of Google Smart Tap Service </summary>
        public GoogleSmartTapPushService GoogleSmartTapPushService
        {
            get { return _googleSmartTapPushService; }
            set { _googleSmartTapPushService = value; }
        }

        internal string VasProgram
        {
            get { return _vasProgram; }
            set { _vasProgram = value; }
        }

        private string _vasMode;
        /// <summary>
        /// The constructor creates this object, and Pack calls it without a null check, so
        /// assigning null makes Pack throw NullReferenceException.
        /// </summary>
        private GoogleSmartTapPushService _googleSmartTapPushService;
        private string _vasProgram;
        /// <summary></summary>
        public VasPushDataReq()
        {
            _vasMode = "";
            _vasProgram = "2";
            _googleSmartTapPushService = new GoogleSmartTapPushService();
        }

        internal byte[] Pack()
        {
            string message = "";
            message += "\u0002";
            message += "A74";
            message += "\u001C";
            message += "1.62";
            message += "\u001C";
            message += _vasProgram;
            message += "\u001C";
            message += _vasMode;
            message += "\u001C";
            message += _googleSmartTapPushService.MakeVasPushData();
            message += "\u0003";

            // STX is dropped before UTF-8 encoding, so the LRC covers everything from the command
            // through ETX; STX is then written back as byte 0.
            byte[] encodedString = System.Text.Encoding.GetEncoding("utf-8").GetBytes(message.Substring(1, message.Length - 1));
            byte lrc = Common.CreateLrc(encodedString);
            byte[] buffer = new byte[encodedString.Length + 2];
            buffer[0] = 2;
            Array.Copy(encodedString, 0, buffer, 1, encodedString.Length);
            buffer[encodedString.Length + 1] = lrc;
            return buffer;
        }
    }
}

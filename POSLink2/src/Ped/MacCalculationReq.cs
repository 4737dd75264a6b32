/*
 * Builds the framed request for a MAC calculation on the terminal. The caller fills the eight
 * string properties, and Pack writes them in a fixed order after a command code and fixed text,
 * all separated by FS. It then frames the text with STX and ETX and appends a check byte over
 * everything after STX. Values are sent as given: nothing here validates them or checks the key
 * type against the work mode.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Ped
{
    [ComVisible(true)]
    [Guid("8C194AB5-7274-4425-95C5-FF0F4120ECD9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MacCalculationReq : Request
    {
        private string _inputData;
        /// <summary>
        /// Input data
        /// </summary>
        public string InputData
        {
            get { return _inputData; }
            set { _inputData = value; }
        }

        private string _encryptionBitmap;
        /// <summary>
        /// Input data encryption flag identifier
        /// </summary>
        public string EncryptionBitmap
        {
            get { return _encryptionBitmap; }
            set { _encryptionBitmap = value; }
        }

        private string _macKeySlot;
        /// <summary>
        /// Specify the Mac key slot used to calculate MAC, only support KEY_CALCULATION_METHOD_API:ANSI X9.9,VALUE:X99
        /// </summary>
        public string MacKeySlot
        {
            get { return _macKeySlot; }
            set { _macKeySlot = value; }
        }

        private string _macWorkMode;
        /// <summary>
        /// Select MAC algorithm
        /// </summary>
        public string MacWorkMode
        {
            get { return _macWorkMode; }
            set { _macWorkMode = value; }
        }

        private string _encryptionKeySlot;
        /// <summary>
        /// Specify the key slot to encrypt the data. Only support data encryption, and support a single key slot encryption.
        /// </summary>
        public string EncryptionKeySlot
        {
            get { return _encryptionKeySlot; }
            set { _encryptionKeySlot = value; }
        }

        private string _paddingChar;
        /// <summary>
        /// Padding character
        /// </summary>
        public string PaddingChar
        {
            get { return _paddingChar; }
            set { _paddingChar = value; }
        }

        private string _macKeyType;
        /// <summary>
        /// MAC Key Type
        /// </summary>
        public string MacKeyType
        {
            get { return _macKeyType; }
            set { _macKeyType = value; }
        }

        private string _ksnFlag;
        /// <summary>
        /// Add serial number to the input data.
        /// </summary>
        public string KsnFlag
        {
            get { return _ksnFlag; }
            set { _ksnFlag = value; }
        }

        /// <summary>
        /// Every property starts empty, so getters never return null and Pack emits an empty field
        /// for each unset value.
        /// </summary>
        public MacCalculationReq()
        {
            _inputData = "";
            _encryptionBitmap = "";
            _macKeySlot = "";
            _macWorkMode = "";
            _encryptionKeySlot = "";
            _paddingChar = "";
            _macKeyType = "";
            _ksnFlag = "";
        }

        /// <summary>
        /// Fields carry no tags and are told apart only by position, so the order below must stay
        /// as it is, and an empty field must still be written. Values are appended unescaped, so an
        /// FS inside a value would read as an extra field boundary.
        /// </summary>
        internal byte[] Pack()
        {
            string pack1 = "";
            pack1 += (Char)Control.STX;
            pack1 += "A84";
            pack1 += (Char)Control.FS;
            pack1 += "1.62";
            pack1 += (Char)Control.FS;
            pack1 += _inputData;
            pack1 += (Char)Control.FS;
            pack1 += _encryptionBitmap;
            pack1 += (Char)Control.FS;
            pack1 += _macKeySlot;
            pack1 += (Char)Control.FS;
            pack1 += _macWorkMode;
            pack1 += (Char)Control.FS;
            pack1 += _encryptionKeySlot;
            pack1 += (Char)Control.FS;
            pack1 += _paddingChar;
            pack1 += (Char)Control.FS;
            pack1 += _macKeyType;
            pack1 += (Char)Control.FS;
            pack1 += _ksnFlag;
            pack1 += (Char)Control.ETX;
            // With every property empty the text is 18 characters: STX, the 3-character code, the
            // 4-character text, nine FS and ETX. Cutting STX leaves 17 bytes for the check byte,
            // and the frame is 19 bytes.
            byte[] buffer = Encoding.GetEncoding("utf-8").GetBytes(pack1.Substring(1, pack1.Length - 1));
            byte lrc = Common.CreateLrc(buffer);
            byte[] buff = new byte[buffer.Length + 2];
            buff[0] = (Byte)Control.STX;
            Array.Copy(buffer, 0, buff, 1, buffer.Length);
            // The check byte is placed last, after ETX, and is not included in its own
            // computation.
            buff[buffer.Length + 1] = lrc;
            return buff;
        }
    }
}

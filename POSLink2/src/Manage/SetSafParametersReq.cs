/*
 * Builds the A54 set-SAF-parameters request frame from eleven string settings. The constructor
 * sets each setting to empty, and the properties store whatever the caller assigns. Pack lays the
 * settings out after the command and version, each preceded by 0x1C, ends with ETX, and appends
 * the check byte that Common.CreateLrc computes over everything after STX. The slots are
 * positional, so an unset value still takes its slot as an empty field and later values keep their
 * positions.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary>
    /// SetSafParametersReq: Set SAF parameters(A54) request implementation.
    /// </summary>
    [ComVisible(true)]
    [Guid("15F0978A-CC73-46B5-B4C1-B8C059697651")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SetSafParametersReq : global::POSLink2.Request
    {
        /// <summary>
        /// SafMode
        /// </summary>
        private String _safMode;
        /// <summary>
        /// Every property here is a plain String pass-through. Pack appends each value as given,
        /// with no length, format or range check, and that holds for the date, count and amount
        /// settings too.
        /// </summary>
        public String SafMode
        {
            get { return _safMode; }
            set { _safMode = value; }
        }
        /// <summary>
        /// StartDateTime
        /// </summary>
        private String _startDateTime;
        public String StartDateTime
        {
            get { return _startDateTime; }
            set { _startDateTime = value; }
        }
        /// <summary>
        /// EndDateTime
        /// </summary>
        private String _endDateTime;
        public String EndDateTime
        {
            get { return _endDateTime; }
            set { _endDateTime = value; }
        }
        /// <summary>
        /// DurationInDays
        /// </summary>
        private String _durationInDays;
        public String DurationInDays
        {
            get { return _durationInDays; }
            set { _durationInDays = value; }
        }
        /// <summary>
        /// MaxNumber
        /// </summary>
        private String _maxNumber;
        public String MaxNumber
        {
            get { return _maxNumber; }
            set { _maxNumber = value; }
        }
        /// <summary>
        /// TotalCeilingAmount
        /// </summary>
        private String _totalCeilingAmount;
        public String TotalCeilingAmount
        {
            get { return _totalCeilingAmount; }
            set { _totalCeilingAmount = value; }
        }
        /// <summary>
        /// CeilingAmountPerCardType
        /// </summary>
        private String _ceilingAmountPerCardType;
        public String CeilingAmountPerCardType
        {
            get { return _ceilingAmountPerCardType; }
            set { _ceilingAmountPerCardType = value; }
        }
        /// <summary>
        /// HaloPerCardType
        /// </summary>
        private String _haloPerCardType;
        public String HaloPerCardType
        {
            get { return _haloPerCardType; }
            set { _haloPerCardType = value; }
        }
        /// <summary>
        /// UploadMode
        /// </summary>
        private String _uploadMode;
        public String UploadMode
        {
            get { return _uploadMode; }
            set { _uploadMode = value; }
        }
        /// <summary>
        /// AutoUploadIntervalTime
        /// </summary>
        private String _autoUploadIntervalTime;
        public String AutoUploadIntervalTime
        {
            get { return _autoUploadIntervalTime; }
            set { _autoUploadIntervalTime = value; }
        }
        /// <summary>
        /// DeleteSAFConfirmation
        /// </summary>
        private String _deleteSAFConfirmation;
        public String DeleteSAFConfirmation
        {
            get { return _deleteSAFConfirmation; }
            set { _deleteSAFConfirmation = value; }
        }

       /// <summary>
        /// Constructor.
        /// </summary>
        public SetSafParametersReq() :
            base()
        {
            // Empty defaults matter because Pack concatenates all eleven fields unconditionally,
            // so a request with nothing set still sends eleven empty slots.
            _safMode = "";
            _startDateTime = "";
            _endDateTime = "";
            _durationInDays = "";
            _maxNumber = "";
            _totalCeilingAmount = "";
            _ceilingAmountPerCardType = "";
            _haloPerCardType = "";
            _uploadMode = "";
            _autoUploadIntervalTime = "";
            _deleteSAFConfirmation = "";   
        }

        /// <summary>
        /// Worked size: with every field empty, the bytes after STX are "A54" (3), FS (1), "1.62"
        /// (4), eleven FS and ETX, 20 bytes. The frame is therefore 22 bytes, with the LRC at index
        /// 21.
        /// </summary>
        internal Byte[] Pack()
        {
            String request = "";


            //STX = charcter 0x02
            request += "\x02";



            //[Command] DataType: dataStr
            //Value :A54
            request += "A54";

            // Field Separator FS = 0x1C
            request += "\x1C";

            //[Version] DataType: dataStr
            request += "1.62";

            //FS
            request += "\x1C";

            //SafMode
            request += _safMode;

            //FS
            request += "\x1C";

            //StartDateTime
            request += _startDateTime;

            //FS
            request += "\x1C";

            //EndDateTime
            request += _endDateTime;

            //FS
            request += "\x1C";

            //DurationInDays
            request += _durationInDays;

            //FS
            request += "\x1C";

            //MaxNumber
            request += _maxNumber;

            //FS
            request += "\x1C";

            //TotalCeilingAmount
            request += _totalCeilingAmount;

            //FS
            request += "\x1C";

            //CeilingAmountPerCardType
            request += _ceilingAmountPerCardType;

            //FS
            request += "\x1C";

            //HaloPerCardType
            request += _haloPerCardType;

            //FS
            request += "\x1C";

            //UploadMode
            request += _uploadMode;

            //FS
            request += "\x1C";

            //AutoUploadIntervalTime
            request += _autoUploadIntervalTime;

            //FS
            request += "\x1C";

            //DeleteSAFConfirmation
            request += _deleteSAFConfirmation;

            //ETX = character 0x03
            request += "\x03";


            byte[] dataBytes;
            byte lrc;
            byte[] msg;

            
            // Substring(1, Length - 1) is what removes the leading STX. The frame length below
            // comes from this UTF-8 byte count, not from request.Length, because a non-ASCII value
            // encodes to more than one byte per character.
            dataBytes = System.Text.Encoding.GetEncoding("utf-8").GetBytes(request.Substring(1, request.Length - 1));
            
            //ETX must be included.
            //STX must be excluded.
            lrc = Common.CreateLrc(dataBytes);

            //First index is for STX=0x02 
            msg = new Byte[dataBytes.Length + 2]; 

            // Index 0 gets STX back as a raw byte and the body is copied from index 1, leaving the
            // last index for the LRC.
            msg[0] = 0x02;
            System.Array.Copy(dataBytes, 0, msg, 1, dataBytes.Length);

            //last index = LRC
            msg[dataBytes.Length + 1] = lrc;


            // Each call returns a new array, so property changes made after packing do not alter a
            // frame already returned.
            return msg;
        }
    }
}

/*
 * Parses the terminal's reply to the PED info request into slot counts and per-key-type lists.
 * UnPack decodes the bytes, cuts the framing and splits the body on FS, then reads fixed
 * positions. Positions 2 and 3 hold the status, position 4 holds four comma-separated counts, and
 * positions 5 to 8 hold the master key, session key, DUKPT and AES DUKPT lists. Each list entry is
 * passed to MasterSessionKeyInfo.Unpack or DukptKeyInfo.Unpack. A list whose field is empty leaves
 * its array null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Ped
{
	/**
	 *  Pad rsp
	 */
	[ComVisible(true)]
	[Guid("B225FB05-999B-407E-A1FD-19A736084F75")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class GetPedInfoRsp : Response
	{

		/// <summary>
		/// All counts are kept as the received text, and nothing here checks them against the
		/// documented range.
		/// </summary>
		private string _masterAvailableKeySlotCount;
        /// <summary>
        /// Master Available KeySlot Count.< /br>
        /// This value contains the information about the type of key.
        /// - Value: 00-20
        /// </summary>
		public string MasterAvailableKeySlotCount
		{
			get { return _masterAvailableKeySlotCount; }
			set { _masterAvailableKeySlotCount = value; }
		}

		private string _messionAvailableKeySlotCount;
        /// <summary>
        /// Messionn Available KeySlot Count.< /br>
        /// This value contains the information about the type of key.
        /// - Value: 00-105
        /// </summary>
		public string MessionAvailableKeySlotCount
		{
			get { return _messionAvailableKeySlotCount; }
			set { _messionAvailableKeySlotCount = value; }
		}

		private string _dukptAvailableKeySlotCount;
        /// <summary>
        /// Dukpt Available KeySlot Count.< /br>
        /// This value contains the information about the type of key.
        /// - Value: 00-10
        /// </summary>
		public string DukptAvailableKeySlotCount
		{
			get { return _dukptAvailableKeySlotCount; }
			set { _dukptAvailableKeySlotCount = value; }
		}

		private string _aesDukptAvailableKeySlotCount;
        /// <summary>
        /// AES Dukpt Available KeySlot Count.< /br>
        /// This value contains the information about the type of key.
        /// - Value: 00-10
        /// </summary>
		public string AesDukptAvailableKeySlotCount
		{
			get { return _aesDukptAvailableKeySlotCount; }
			set { _aesDukptAvailableKeySlotCount = value; }
		}

		private MasterSessionKeyInfo[] _tmk;
        /// <summary>
        /// TMK Information
        /// </summary>
		public MasterSessionKeyInfo[] Tmk
		{
			get { return _tmk; }
			set { _tmk = value; }
		}

		private MasterSessionKeyInfo[] _tpk;
        /// <summary>
        /// TPK Information
        /// </summary>
		public MasterSessionKeyInfo[] Tpk
		{
			get { return _tpk; }
			set { _tpk = value; }
		}

		private MasterSessionKeyInfo[] _tak;
        /// <summary>
        /// TAK Information
        /// </summary>
		public MasterSessionKeyInfo[] Tak
		{
			get { return _tak; }
			set { _tak = value; }
		}

		private MasterSessionKeyInfo[] _tdk;
        /// <summary>
        /// TDK Information
        /// </summary>
		public MasterSessionKeyInfo[] Tdk
		{
			get { return _tdk; }
			set { _tdk = value; }
		}

        private DukptKeyInfo[] _dukptKey;
        /// <summary>
        /// DUKPT Information
        /// </summary>
        public DukptKeyInfo[] DukptKey
        {
            get { return _dukptKey; }
            set { _dukptKey = value; }
        }

        private DukptKeyInfo[] _aesDukptKey;
        /// <summary>
        /// AES Dukpt Information
        /// </summary>
        public DukptKeyInfo[] AesDukptKey
        {
            get { return _aesDukptKey; }
            set { _aesDukptKey = value; }
        }

        public GetPedInfoRsp() { }

		internal bool UnPack(byte[] buffer)
		{
            // ISO-8859-1 maps every byte to exactly one character, so the character offsets used
            // below match byte offsets and no byte is dropped in decoding.
            string msg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // A reply shorter than five characters cannot hold the parts cut off below, so it is
            // rejected and every property keeps its prior value.
            if (msg.Length < 5) return false;
            // Drops the first three and the last two characters, so a reply of exactly five
            // characters leaves an empty body.
            msg = msg.Substring(3, msg.Length - 5);
            string[] fields = msg.Split((char)Control.FS);
            // Positions up to 8 are read below, so this relies on Common.FillStringArray giving at
            // least nine entries when the reply carries fewer fields.
            fields = Common.FillStringArray(fields);
            _responseCode = fields[2];
            _responseMessage = fields[3];
            // For example, "02,05,01,00" gives MasterAvailableKeySlotCount 02,
            // MessionAvailableKeySlotCount 05, DukptAvailableKeySlotCount 01 and
            // AesDukptAvailableKeySlotCount 00.
            string[] fields1 = fields[4].Split(',');
            fields1 = Common.FillStringArray(fields1);
            _masterAvailableKeySlotCount = fields1[0];
            _messionAvailableKeySlotCount = fields1[1];
            _dukptAvailableKeySlotCount = fields1[2];
            _aesDukptAvailableKeySlotCount = fields1[3];

            if (string.IsNullOrEmpty(fields[5]) == false) 
            {
                // TMK entries are separated by US, and each entry is "slot,kcv".
                string[] fields2 = fields[5].Split((char)Control.US);
                _tmk = new MasterSessionKeyInfo[fields2.Length];
                for (int i = 0; i < _tmk.Length; i++)
                {
                    _tmk[i] = new MasterSessionKeyInfo();
                    _tmk[i].Unpack(fields2[i]);
                }
            }
            if (string.IsNullOrEmpty(fields[6]) == false) 
            {
                // Field 6 holds three GS-separated groups in the order TPK, TAK, TDK, and each
                // group is a US-separated list. Groups 1 and 2 are read even if a GS is missing,
                // which again relies on FillStringArray. For example, "000,A1B2C3" US "001,D4E5F6"
                // GS "002,0A0B0C" GS "003,112233" gives two TPK entries and one entry each for TAK
                // and TDK.
                string[] fields2 = fields[6].Split((char)Control.GS);
                fields2 = Common.FillStringArray(fields2);
                string[] fields3 = fields2[0].Split((char)Control.US);
                _tpk = new MasterSessionKeyInfo[fields3.Length];

                for (int i = 0; i < _tpk.Length; i++)
                {
                    _tpk[i] = new MasterSessionKeyInfo();
                    _tpk[i].Unpack(fields3[i]);
                }
                // Splitting an empty group yields one empty string, so an empty TAK or TDK group
                // still produces a one-element array whose entry is parsed from "".
                string[] fields4 = fields2[1].Split((char)Control.US);
                _tak = new MasterSessionKeyInfo[fields4.Length];
                for (int i = 0; i < _tak.Length; i++)
                {
                    _tak[i] = new MasterSessionKeyInfo();
                    _tak[i].Unpack(fields4[i]);
                }
                string[] fields5 = fields2[2].Split((char)Control.US);
                _tdk = new MasterSessionKeyInfo[fields5.Length];
                for (int i = 0; i < _tdk.Length; i++)
                {
                    _tdk[i] = new MasterSessionKeyInfo();
                    _tdk[i].Unpack(fields5[i]);
                }
            }

            if(string.IsNullOrEmpty(fields[7]) == false)
            {
                // Each DUKPT entry carries three comma-separated parts, slot, KSN and KCV, and
                // DukptKeyInfo.Unpack reads them in that order.
                string[] fields6 = fields[7].Split((Char)Control.US);
                _dukptKey = new DukptKeyInfo[fields6.Length];
                for (int i = 0; i < _dukptKey.Length; i++) 
                {
                    _dukptKey[i] = new DukptKeyInfo();
                    _dukptKey[i].Unpack(fields6[i]);
                }
            }

            if (string.IsNullOrEmpty(fields[8]) == false)
            {
                // AES DUKPT entries use the same US separator and entry layout as field 7.
                string[] fields7 = fields[8].Split((char)Control.US);
                _aesDukptKey = new DukptKeyInfo[fields7.Length];
                for (int i = 0; i < _aesDukptKey.Length; i++)
                {
                    _aesDukptKey[i] = new DukptKeyInfo();
                    _aesDukptKey[i].Unpack(fields7[i]);
                }
            }
            // True only means the reply was long enough to cut. Values are taken by position
            // whatever the response code says.
            return true;
		}
		internal override bool UnPackJson(byte[] buffer)
		{
			return false;
		}

    }
}

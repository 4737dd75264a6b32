/*
 * Shared static helpers for building and parsing terminal messages. They cover control characters
 * used as frame markers and separators, an XOR checksum, byte-array search, slicing and joining,
 * Base64 conversion, and a search of an exception chain for a Win32 error code. Lookup tables map
 * wire code strings to enum values by array position, and paired Parse methods convert in both
 * directions through those tables.
 */
using System;
using System.ComponentModel;
using POSLink2.Manage;
using POSLink2.Const;

namespace POSLink2
{
    static partial class Common
    {
        internal enum LogTypeEnum
        {
            ERROR,
            DEBUG
        }
     internal const string Version = "1.62";
     internal const string DllVersion = "V1.06.00";
        // Special Character
     internal const char Stx = (char)0x02;
     internal const char Etx = (char)0x03;
     internal const char Eot = (char)0x04;
     internal const char Enq = (char)0x05;
     internal const char Ack = (char)0x06;
     internal const char Nak = (char)0x15;
     internal const char Fs = (char)0x1C;
     internal const char Gs = (char)0x1D;
     internal const char Us = (char)0x1F;
     internal const char Rs = (char)0x1E;
     internal const char Comma = (char)0x2C;
     internal const char Vertical = (char)0x7C;
     internal const char EqualSign = (char)0x3D;

     /// <summary>
     /// Fixed length of the array that FillStringArray returns.
     /// </summary>
     internal const int RseponseMaxCount = 50;


        //Parse
        internal static readonly string[] CardType = new string[]{"","01","02","03","04","05","06","07","08","09","10",
                                                                "11","12","13","14","15","16","17","18","19","20","99"};

        /// <summary>
        /// In each code table the array index is the enum value. The parsers cast the matching
        /// index to the enum, and the ToString methods index the array with the enum's number.
        /// Index 0 holds the empty string.
        /// </summary>
        internal static readonly string[] EdcType = new string[] { "", "00", "01", "02", "03", "04", "05", "06", "07", "99"};

        internal static readonly string[] FileType = new string[] { "", "0", "1", "2", "3"};

        /// <summary>
        /// "00" sits at index 1 and "99" at index 44.
        /// </summary>
        internal static readonly string[] TransType = new string[] {   "","00","01","02","03","04","05","06","07","08","09","10",
                                                                    "11","12","13","14","15","16","17","18","19","20","21","22",
                                                                    "23","24","25","26","27","28","29","30","31","32","33","34",
                                                                    "35","36","37","38","39","40","41","42","99"};

        /// <summary>
        /// Four-digit codes: "0001" sits at index 1 and "9999" at index 33.
        /// </summary>
        internal static readonly string[] VehicleClassId = new string[] { "","0001", "0002", "0003", "0004", "0005", "0006", "0007", "0008", "0009", "0010",
                                                                        "0011", "0012", "0013", "0014", "0015", "0016", "0017", "0018", "0019", "0020",
                                                                        "0021", "0022", "0023", "0024", "0025", "0026", "0027", "0028", "0029", "0030",
                                                                        "0031", "0032", "9999" };

        /// <summary>
        /// Resolved once, by building an instance, when the class is first initialized.
        /// </summary>
        internal static readonly Type UpdateResourceFileReq = new UpdateResourceFileReq().GetType();

        /// <summary>
        /// Strips the separator repeatedly while the string ends with it, so "a|b||" with "|"
        /// becomes "a|b", and separators inside the string stay.
        /// </summary>
        internal static string RemoveUslessSeparator(string message, string separator)
        {
            string result = message;


            while (result.Length >= separator.Length && result.LastIndexOf(separator) == result.Length - separator.Length)
            {
                result = result.Substring(0, result.Length - separator.Length);
            }

            return result;
        }
     /// <summary>
     /// XOR of every byte. An empty buffer gives 0x00, and {0x31, 0x32} gives 0x03.
     /// </summary>
     internal static byte CreateLrc(byte[] buf)
     {
      byte Lrc = 0x00;
      for (int i = 0; i < buf.Length; i++)
      {
       Lrc ^= buf[i];
      }
      return Lrc;
     }
     /// <summary>
     /// Returns the start index of the first full occurrence of lookForArray, or -1 if there is
     /// none. Searching {2,3} in {1,2,3,2,3} returns 1.
     /// </summary>
     internal static int ByteIndexOf(byte[] sourceArray, byte[] lookForArray)
     {
      bool found = false;
      int resultIndex = -1;

         for (int i = 0; i < sourceArray.Length; i++)
         {
          //找到第一個byte
          if (sourceArray[i].Equals(lookForArray[0]))
          {
           for (int j = 0; j < lookForArray.Length; j++)
           {
            // A match cut off by the end of sourceArray fails this bounds check, and the outer
            // scan continues with the next start position.
            if (i + j >= sourceArray.Length || !sourceArray[i + j].Equals(lookForArray[j]))
            {
             break;
            }

            if (j == lookForArray.Length - 1)
            {
             found = true;
             resultIndex = i;
            }
           }

          }

          if (found) break;
         }


         return resultIndex;
     }
     /// <summary>
     /// Copies length bytes starting at index into a new array. Array.Copy throws if that range
     /// runs past the end of the source.
     /// </summary>
     internal static byte[] SubArray(byte[] sourceArray, int index, int length)
     {
      byte[] result = new byte[length];
      Array.Copy(sourceArray, index, result, 0, length);

      return result;
     }
        /// <summary>
        /// The result always has RseponseMaxCount (50) entries. A 3-element input gives its 3
        /// values followed by 47 empty strings, and entries past 50 are dropped.
        /// </summary>
        internal static string[] FillStringArray(string[] sorceStrArray)
        {
            string[] result = new string[RseponseMaxCount];

            for (int i = 0; i < RseponseMaxCount; i++)
            {
                result[i] = "";

                if (i < sorceStrArray.Length)
                    result[i] = sorceStrArray[i];
            }
            return result;
        }

     /// <summary>
     /// A null side counts as empty, so the result is never null and is always a newly allocated
     /// array.
     /// </summary>
     internal static byte[] ConcatArray(byte[] firstArray, byte[] secondArray)
     {
      if (firstArray == null)
      {
       firstArray = new byte[0];
      }
      if (secondArray == null)
      {
       secondArray = new byte[0];
      }
      byte[] result = new byte[firstArray.Length + secondArray.Length];
      Array.Copy(firstArray, 0, result, 0, firstArray.Length);
      Array.Copy(secondArray, 0, result, firstArray.Length, secondArray.Length);
      return result;
     }
        /// <summary>
        /// Base64-encodes the data. Any exception, such as the one thrown for null input, gives an
        /// empty string.
        /// </summary>
        internal static string EncryptBase64Data(byte[] data)
        {
            try
            {
                return Convert.ToBase64String(data);
            }
            catch (Exception)
            {
                return "";

            }
        }
        /// <summary>
        /// Invalid Base64 or null input gives an empty array instead of an exception.
        /// </summary>
        internal static byte[] DecodeBase64Data(string data)
        {
            try
            {
                return Convert.FromBase64String(data);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }
     /// <summary>
     /// Checks e and then each nested InnerException in turn. It returns true at the first
     /// Win32Exception whose ErrorCode equals the given value, and false once the chain ends.
     /// </summary>
     internal static bool ExceptionContainsErrorCode(Exception e, int ErrorCode)
     {
      Win32Exception exception = e as Win32Exception;
      if ((exception != null) && (ErrorCode == exception.ErrorCode))
      {
       return true;
      }
      if (e.InnerException != null)
      {
       return ExceptionContainsErrorCode(e.InnerException, ErrorCode);
      }
      return false;
     }

        /// <summary>
        /// Compares type with every table entry and casts the matching index to the enum, so "99"
        /// gives (CardType)21. Unknown text or null keeps the starting Empty value. The parsers
        /// below follow the same pattern.
        /// </summary>
        internal static CardType ParseStringToCardType(string type)
        {
            CardType result = Const.CardType.Empty;

            for(int i = 0; i < Common.CardType.Length; i++)
            {
                if (type == Common.CardType[i])
                    result = (CardType)i;
            }
            return result;
        }
        /// <summary>
        /// Indexes the table with the enum's number, so a value beyond the table's length throws
        /// IndexOutOfRangeException. The other ToString methods behave the same way.
        /// </summary>
        internal static string ParseCardTypeToString(CardType type)
        {
            return Common.CardType[(int)type];
        }

        /// <summary>
        /// "00" is at index 1, so it parses to (EdcType)1, and "99" parses to (EdcType)9.
        /// </summary>
        internal static EdcType ParseStringToEdcType(string type)
        {
            EdcType result = Const.EdcType.Empty;

            for(int i = 0; i < Common.EdcType.Length; i++)
            {
                if (type == Common.EdcType[i])
                    result = (EdcType)i;
            }

            return result;
        }
        internal static string ParseEdcTypeToString(EdcType type)
        {
            return Common.EdcType[(int)type];
        }

            /// <summary>
            /// Codes are single digits: "0" parses to (FileType)1 and "3" to (FileType)4.
            /// </summary>
            internal static FileType ParseStringToFileType(string type)
        {
            FileType result = Const.FileType.Empty;

            for (int i = 0; i < Common.FileType.Length; i++)
            {
                if (type == Common.FileType[i])
                    result = (FileType)i;
            }

            return result;
        }
        internal static string ParseFileTypeToString(FileType type)
        {
            return Common.FileType[(int)type];
        }

        /// <summary>
        /// "00" parses to (TransType)1 and "99" to (TransType)44.
        /// </summary>
        internal static TransType ParseStringToTransType(string type)
        {
            TransType result = Const.TransType.Empty;

            for (int i = 0; i < Common.TransType.Length; i++)
            {
                if (type == Common.TransType[i])
                    result = (TransType)i;
            }

            return result;
        }
        internal static string ParseTransTypeToString(TransType type)
        {
            return Common.TransType[(int)type];
        }

        /// <summary>
        /// "0001" parses to (VehicleClassId)1 and "9999" to (VehicleClassId)33.
        /// </summary>
        internal static VehicleClassId ParseStringToVehicleClassId(string type)
        {
            VehicleClassId result = Const.VehicleClassId.Empty;

            for (int i = 0; i < Common.VehicleClassId.Length; i++)
            {
                if (type == Common.VehicleClassId[i])
                    result = (VehicleClassId)i;
            }

            return result;
        }
        internal static string ParseVehicleClassIdToString(VehicleClassId type)
        {
            return Common.VehicleClassId[(int)type];
        }
  }
}

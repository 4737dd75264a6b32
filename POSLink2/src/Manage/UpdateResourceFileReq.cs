/*
 * Splits a local file into chunks for upload, in two forms. Pack reads the file in fixed 3000-byte
 * chunks and builds one STX/ETX/LRC frame per chunk, carrying its byte offset, Base64 data, a
 * more-follows flag, the file type and the target device. PackJson reads chunks of PackageSize
 * bytes and returns them as ResourceFileData objects with the same kinds of fields. Both call
 * ReadFileToArray, which reports failure as a negative code, and both return null on that failure.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary> Update Resource File </summary>
    [ComVisible(true)]
    [Guid("C804604C-DBFB-45E6-AD8D-08DC6975F784")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class UpdateResourceFileReq : Request
    {
        /// <summary>
        /// M: File URL:
        /// Absolute path. File URL on the POS device
        /// </summary>
        public string FileUrl
        {
            get { return _fileUrl; }
            set { _fileUrl = value; }
        }

        /// <summary>
        /// File Type:
        /// </summary>
        public Const.FileType FileType
        {
            get { return Common.ParseStringToFileType(_fileType); }
            set { _fileType = Common.ParseFileTypeToString(value); }
        }

        /// <summary>
        /// M for Update Portable Lib GW: Target Device
        /// </summary>
        public string TargetDevice
        {
            get { return _targetDevice; }
            set { _targetDevice = value; }
        }

        /// <summary>
        /// Holds the flag of the last frame Pack built: "1" while more chunks follow, "0" for the
        /// final one.
        /// </summary>
        internal string Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        /// <summary>
        /// Chunk size used by PackJson; Pack ignores it and uses 3000. Defaults to 45000.
        /// </summary>
        internal int PackageSize
        {
            get { return _packageSize; }
            set { _packageSize = value; }
        }

        /// <summary>
        /// Declared with new, so it hides the inherited CommType; code holding this object as a
        /// Request reads the base member instead.
        /// </summary>
        internal new string CommType
        {
            get { return _commType; }
            set { _commType = value; }
        }

        private string _fileUrl;
        private string _fileType;
        private string _targetDevice;
        private string _flag;
        private int _packageSize;
        private string _commType;
        /// <summary></summary>
        public UpdateResourceFileReq()
        {
            _flag = "";
            _fileUrl = "";
            // FileType and TargetDevice stay null here, so unless set they go out as empty fields
            // from Pack and as null from PackJson.
            PackageSize = 45000;
        }


        internal List<byte[]> Pack()
        {
            List<byte[]> packs;
            // This chunk size must match the 3000 used for offsets below, since offsets are
            // computed as 3000 times the chunk index rather than from chunk lengths.
            int retInt = ReadFileToArray(out packs, 3000);
            List<byte[]> buffer = new List<byte[]>();
            if(retInt != 0)
            {
                return null;
            }
            // An empty file yields no chunks, so the loop never runs and an empty list is
            // returned, not null.
            for (int i = 0; i < packs.Count; i++)
            {
                string data = "";
                try
                {
                    data = Convert.ToBase64String(packs[i]);
                }
                catch (ArgumentNullException)
                {
                    return null;
                }

                string message = "";
                message += "\u0002";
                message += "A18";
                message += "\u001C";
                message += "1.62";
                message += "\u001C";
                // Example: a 7000-byte file gives chunks of 3000, 3000 and 1000 bytes at offsets
                // 0, 3000 and 6000, flagged 1, 1 and 0.
                message += (3000 * i).ToString();
                message += "\u001C";
                message += data;
                message += "\u001C";
                if (i == packs.Count - 1)
                {
                    _flag = "0";
                }
                else
                {
                    _flag = "1";
                }
                message += _flag;
                message += "\u001C";
                message += _fileType;
                message += "\u001C";
                message += _targetDevice;
                message += "\u0003";

                // As in the other requests, STX is left out of the encoded text and the LRC, then
                // written as byte 0, and the LRC byte closes the frame.
                byte[] tmpBuffer = System.Text.Encoding.GetEncoding("utf-8").GetBytes(message.Substring(1, message.Length - 1));
                byte lrc = Common.CreateLrc(tmpBuffer);
                byte[] strFancyhack = new byte[tmpBuffer.Length + 2];
                strFancyhack[0] = 2;
                Array.Copy(tmpBuffer, 0, strFancyhack, 1, tmpBuffer.Length);
                strFancyhack[tmpBuffer.Length + 1] = lrc;
                buffer.Add(strFancyhack);
            }
            return buffer;
        }

        internal ResourceFileData[] PackJson()
        {
            List<byte[]> packs = new List<byte[]>();
            int err = ReadFileToArray(out packs, PackageSize);
            if (err != 0)
            {
                return null;
            }

            if (packs == null)
            {
                return null;
            }

            ResourceFileData[] ResourceFileDataS = null;
            // Unlike Pack, an empty file counts as failure here and returns null.
            if (packs.Count > 0)
            {
                ResourceFileDataS = new ResourceFileData[packs.Count];
            }
            else
            {
                return null;
            }

            int offset = 0;
            int DataNum = packs.Count;
            List<string> dataArray = new List<string>();
            for (int i = 0; i < DataNum; i++)
            {
                try
                {
                    dataArray.Add(Convert.ToBase64String(packs[i]));
                }
                catch (ArgumentNullException)
                {
                    return null;
                }
            }

            for (int i = 0; i < DataNum; i++)
            {
                ResourceFileDataS[i] = new ResourceFileData();


                if (i < DataNum - 1)
                {
                    ResourceFileDataS[i].Flag = "1";
                }
                else
                {
                    ResourceFileDataS[i].Flag = "0";
                }
                ResourceFileDataS[i].Data = dataArray[i];
                ResourceFileDataS[i].PackageType = _fileType;

                ResourceFileDataS[i].Offset = offset.ToString();
                ResourceFileDataS[i].TargetDevice = _targetDevice;
                // Offsets advance by each chunk's actual length; with the default 45000 and a
                // 100000-byte file the offsets are 0, 45000 and 90000, the last chunk holding
                // 10000 bytes.
                offset += packs[i].Length;
            }
            return ResourceFileDataS;
        }

        /// <summary>
        /// Reads the whole file into chunks of packageLen bytes and returns 0 on success, or -2 for
        /// a bad path argument, -3 for an unsupported path format, -4 for a missing file, -5 for a
        /// missing directory, -6 for a path too long, and -1 for any other exception, including
        /// division by zero when packageLen is 0. After a failure, packs holds only the chunks read
        /// before the error.
        /// </summary>
        internal int ReadFileToArray(out List<byte[]> packs, int packageLen)
        {
            packs = new List<byte[]>();
            int packCount = 0;
            try
            {
                FileStream fs = new FileStream(_fileUrl, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The chunk count is the length divided by packageLen, rounded up: 7000 bytes at
                // 3000 gives 2 with 1000 left over, so 3 chunks, and only the last one is shorter.
                if (fs.Length % packageLen == 0)
                {
                    packCount = (int)fs.Length / packageLen;
                }
                else
                {
                    packCount = (int)fs.Length / packageLen + 1;
                }

                for (int i = 0; i < packCount; i++)
                {
                    int len = packageLen;
                    if (i == packCount - 1)
                    {
                        len = (int)fs.Length - (packageLen * i);
                    }
                    byte[] tmpBuffer = new byte[len];
                    Array.Clear(tmpBuffer, 0, len);
                    long readLength = fs.Read(tmpBuffer, 0, len);
                    byte[] buffer = new byte[len];
                    Array.Clear(buffer, 0, buffer.Length);
                    Array.Copy(tmpBuffer, 0, buffer, 0, readLength);
                    buffer = tmpBuffer;
                    packs.Add(buffer);
                }
                fs.Close();
            }
            catch (ArgumentException)
            {/*The file's name is null or contains only white spaces ,or contains one or more invalid characters.*/
                return -2;
            }
            catch (NotSupportedException)
            {/*file's name is incorrect format.*/
                return -3;
            }
            catch (FileNotFoundException)
            {/*File does not exist.*/
                return -4;
            }
            catch (DirectoryNotFoundException)
            {/*The specified path is invalid*/
                return -5;
            }
            catch (PathTooLongException)
            {/*The specified path, file name, or both exceed the system-defined maximum length*/
                return -6;
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }
    }
}

/*
 * Connects a smart-card reader to a list of WebSocket clients. NFCReaderService must run first: it
 * stores the sockets, creates the CardIo, subscribes to reader state changes and sets the block
 * number. When a card becomes present and NFC.NfcData is empty, the block is read, trailing zero
 * bytes are trimmed, and the bytes are turned into text. That text is sent as JSON with Key "NFC"
 * to every socket. Otherwise NfcData is UTF-8 encoded, fitted to 16 bytes and written to that
 * block. Failures are recorded in the status strings rather than raised.
 */
using Fleck;
using Newtonsoft.Json;
using SnappyWinscard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NFCReader
{
    public class NfcCardReader
    {
        List<IWebSocketConnection> AllSockets { get; set; }

        public CardIo CardIo { get; set; }
        public string TextBlockReaderState { get; set; }

        public string TextBlockStatus { get; set; }
        public string TextBoxBlock { get; set; }
        public string TextBlockSubStatus { get; set; }
        public string TextBox { get; set; }
        public byte[] DataRead { get; set; }

        private byte KeyType => 96;
        private byte KeySlot => 0;
        private byte Block
        {
            get
            {


                // The block is parsed again on every access. Non-numeric text, 0 or values above
                // 63 set the message and throw; ReadBlock swallows this, but nothing catches it on
                // the write path.
                if (byte.TryParse(TextBoxBlock, out byte n) && n > 0 && n <= 63)
                    return n;
                TextBlockSubStatus = "Please enter a Block No from 0 to 63";
                throw new ArgumentException();
            }
        }

        private enum TextFormat
        {
            Hex,
            Normal,
            Stretched
        }
        private byte[] Data
        {
            // The getter always uses text mode, so writes get one byte per character of TextBox,
            // fitted to 16 bytes.
            get { return GetBytes(false, TextBox, 16); }
            set { SetBytes(value, TextFormat.Normal); }

        }

        /// <summary>
        /// In hex mode, "0A FF" with length 4 is padded to "0A FF 00 00" and gives {0x0A, 0xFF, 0,
        /// 0}. A word that is not hex sets the status and returns null.
        /// </summary>
        private byte[] GetBytes(bool isChecked, string textBox, int length)
        {
            TextBlockStatus = "";

            string[] textWords;

            if (isChecked)
            {
                textWords = textBox.Split(new char[] { ' ' });

                var fitToLength = false;

                if (textWords.Length > length)
                {
                    textWords = textWords.Take(length).ToArray();

                    fitToLength = true;
                }
                else if (textWords.Length < length)
                {
                    // Pad with zeros
                    textWords = textWords.Concat(Enumerable.Repeat("00", length - textWords.Length)).ToArray();

                    fitToLength = true;
                }

                var bytes = new byte[length];

                for (var n = 0; n < textWords.Length; n++)
                {
                    var word = textWords[n];

                    if (byte.TryParse(word, System.Globalization.NumberStyles.HexNumber, null, out byte b))
                        bytes[n] = b;
                    else
                    {
                        TextBlockStatus = $"Cannot parse word {n} ({word}).";
                        return null;
                    }

                }

                if (fitToLength)
                    textBox = string.Join(" ", textWords);

                return bytes;
            }
            else
            {
                var text = textBox;

                // Pad right with nulls to get a 16-byte value.
                if (text.Length < length)
                {
                    text += new string('\0', length - text.Length);
                }
                else if (text.Length > length)
                {
                    text = text.Substring(0, length);
                    textBox = text;
                }

                // Casting keeps only the low 8 bits of each char. "AB" gives 65, 66 followed by 14
                // zero bytes.
                return text.ToCharArray().Select(c => (byte)c).ToArray();
            }
        }
        private void SetBytes(byte[] bytes, TextFormat textFormat)
        {


            // Hex output ends each byte with a space, as in "0A FF ". Stretched adds two spaces
            // after each char. Normal maps each byte straight to one char.
            TextBox = bytes.Aggregate("", (s,
                b) => textFormat switch
                {
                    TextFormat.Hex => $"{s}{b:X2} ",
                    TextFormat.Stretched => $"{s}{((char)b)}  ",
                    TextFormat.Normal => $"{s}{((char)b)}",
                    _ => throw new ArgumentException(),
                });
        }

        public byte[] ReadBlock()
        {
            byte[] array = null;
            try
            {
                array = CardIo.ReadCardBlock(Block, KeyType, KeySlot);
                // On any exception, including an invalid block, the result is null.
                array = TrimTailingZeros(array);
            }
            catch
            {
            }
            return array;
        }

        /// <summary>
        /// For example, {0x41, 0, 0x42, 0, 0} becomes {0x41, 0, 0x42}. An all-zero array becomes
        /// empty.
        /// </summary>
        public byte[] TrimTailingZeros(byte[] arr)
        {
            if (arr == null || arr.Length == 0)
                return arr;
            return arr
                .Reverse()
                .SkipWhile(x => x == 0)
                .Reverse()
                .ToArray();
        }
        private void CardIo_ReaderStateChanged(CardIo.ReaderState readerState)
        {
           TextBlockReaderState = readerState.ToString();

            // Only a card arriving triggers a read or a write; other state changes just update the
            // state text.
            if (readerState != CardIo.ReaderState.Present)
                return;
            if (string.IsNullOrEmpty(NFC.NfcData))
            {
                VerifyCard();
                ResponseModel responseModel = new ResponseModel();
                responseModel.Key = "NFC";
                responseModel.Value = TextBox;
                string content = JsonConvert.SerializeObject(responseModel);
                // ToList sends over a snapshot of the shared socket list.
                AllSockets.ToList().ForEach((Action<IWebSocketConnection>)delegate (IWebSocketConnection s)
                {
                    s.Send(content);
                });
            }
            else
            {
                // The setter stores the bytes as characters in TextBox, and WriteNfcBlock reads
                // them back through the Data getter.
                Data = Encoding.UTF8.GetBytes(NFC.NfcData);
                WriteNfcBlock();
            }
        }

        private bool ConnectCard()
        {
            if (!CardIo.ConnectCard())
            {
                TextBlockStatus = CardIo.StatusText;
                return false;
            }
            return true;
        }

        public void VerifyCard()
        {
            if (ConnectCard())
            {
                DataRead = ReadBlock();
                // A failed read yields an empty array, so an empty string is sent.
                DataRead = DataRead ?? new byte[] { };

                SetBytes(DataRead, TextFormat.Normal);
            }
        }

        public void WriteNfcBlock()
        {
            if (ConnectCard())
            {
                CardIo.WriteCardBlock(Data, Block, KeyType, KeySlot);

            }
        }

        /// <summary>
        /// The block defaults to "1". The handler fires on CardIo's reader-state events.
        /// </summary>
        public void NFCReaderService(List<IWebSocketConnection> allSockets, string block = "1")
        {

            AllSockets = allSockets;
            CardIo = new CardIo();

            CardIo.ReaderStateChanged += new Action<CardIo.ReaderState>(CardIo_ReaderStateChanged);

            this.TextBoxBlock = block;
        }
    }
    public class ResponseModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

// Stand-in for SnappyWinscard's CardIo (a PC/SC card reader, a device): the card on the reader is the file NfcCard.bin in the program's folder (16 bytes a block).
using System;
using System.IO;
using System.Threading;

namespace SnappyWinscard
{
    public class CardIo
    {
        public enum ReaderState
        {
            Empty,
            Present
        }

        private const int BlockSize = 16;
        private readonly string cardFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NfcCard.bin");

        public event Action<ReaderState> ReaderStateChanged;

        public string StatusText { get; private set; } = "";

        public CardIo()
        {
            new Thread(WatchReader) { IsBackground = true }.Start();
        }

        private void WatchReader()
        {
            bool present = false;
            while (true)
            {
                if (File.Exists(cardFile) != present)
                {
                    present = !present;
                    ReaderStateChanged?.Invoke(present ? ReaderState.Present : ReaderState.Empty);
                }
                Thread.Sleep(100);
            }
        }

        public bool ConnectCard()
        {
            bool present = File.Exists(cardFile);
            StatusText = present ? "Card connected" : "No card on the reader";
            return present;
        }

        public byte[] ReadCardBlock(byte block, byte keyType, byte keySlot)
        {
            byte[] card = File.ReadAllBytes(cardFile);
            byte[] data = new byte[BlockSize];
            if (card.Length > block * BlockSize)
            {
                Array.Copy(card, block * BlockSize, data, 0, Math.Min(BlockSize, card.Length - block * BlockSize));
            }
            return data;
        }

        public void WriteCardBlock(byte[] data, byte block, byte keyType, byte keySlot)
        {
            byte[] card = File.ReadAllBytes(cardFile);
            if (card.Length < (block + 1) * BlockSize)
            {
                Array.Resize(ref card, (block + 1) * BlockSize);
            }
            Array.Copy(data, 0, card, block * BlockSize, Math.Min(BlockSize, data.Length));
            File.WriteAllBytes(cardFile, card);
        }
    }
}

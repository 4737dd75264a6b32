/*
 * Two serial-port customer display drivers implement the same Display contract. Each Display call
 * builds a new SerialPort from the stored port name and baud rate (8 data bits, no parity, one
 * stop bit), opens it, discards pending input, sends a single 0x0C clear byte, writes the text and
 * disposes the port, so no connection is held between calls. M1 sends the string as text, while M2
 * wraps its UTF-8 bytes in a framed command built by SendData.
 */
namespace PoleDisplay
{
    using System.IO.Ports;
    using System.Text;

    /// <summary>
    /// M1客显
    /// </summary>
    public class PoleDisplayM1 : IPoleDisplay
    {
        /// <summary>
        /// 获取客显串口
        /// </summary>
        public string PolePort { get; set; }

        /// <summary>
        /// 获取客显波特率
        /// </summary>
        public int PoleRate { get; set; }

        /// <summary>
        /// 客显实例化M1
        /// </summary>
        /// <param name="poleCom">串口号</param>
        /// <param name="poleRate">波特率</param>
        public PoleDisplayM1(string poleCom = null, int poleRate = 9600)
        {
            // Nothing is opened here; both values are read again on every Display call, so
            // changing the properties affects the next call.
            this.PolePort = poleCom;
            this.PoleRate = poleRate;
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="pole_str">显示的数据</param>
        /// <param name="line">行数</param>
        public void Display(string pole_str, int line = 1)
        {
            byte[] clearScreenBytes = new byte[] { 0x0C };
            // A new port object is created per call rather than kept in a field.
            var serialPort0 = new SerialPort(this.PolePort, this.PoleRate, Parity.None, 8, StopBits.One);
            if (!serialPort0.IsOpen)
            {
                serialPort0.Open();
            }

            // Drops any bytes the device sent earlier, since only writing follows.
            serialPort0.DiscardInBuffer();
            serialPort0.Write(clearScreenBytes, 0, 1);
            if (line == 0)
            {
                serialPort0.Write(pole_str);
            }
            else
            {
                serialPort0.WriteLine(pole_str);
            }

            // Disposing closes the port so the next Display call can open it again.
            serialPort0.Dispose();
        }
    }

    /// <summary>
    /// M2客显
    /// </summary>
    public class PoleDisplayM2 : IPoleDisplay
    {
        /// <summary>
        /// 获取客显串口
        /// </summary>
        public string PolePort { get; set; }

        /// <summary>
        /// 获取客显波特率
        /// </summary>
        public int PoleRate { get; set; }

        /// <summary>
        /// 客显实例化M2
        /// </summary>
        /// <param name="poleCom">串口号</param>
        /// <param name="poleRate">波特率</param>
        public PoleDisplayM2(string poleCom = null, int poleRate = 9600)
        {
            this.PolePort = poleCom;
            this.PoleRate = poleRate;
        }

        /// <summary>
        /// 客显清屏
        /// </summary>
        /// <returns>清屏指令</returns>
        public byte[] ClearScreen()
        {
            // A fresh array is returned each time, so a caller changing it affects no other call.
            return new byte[] { 0x0C };
        }

        /// <summary>
        /// 设置波特率
        /// </summary>
        /// <param name="rates">波特率</param>
        /// <returns>修改波特率指令</returns>
        public byte[] SetRates(int rates)
        {
            // Only builds the command bytes; it neither sends them nor changes PoleRate.
            byte[] rate;
            switch (rates)
            {
                case 9600:
                    rate = new byte[] { 0x02, 0x42, 0x1E }; // 9600
                    break;
                case 4800:
                    rate = new byte[] { 0x02, 0x42, 0x1F }; // 4800
                    break;
                case 2400:
                    rate = new byte[] { 0x02, 0x42, 0x20 }; // 2400
                    break;
                case 1200:
                    rate = new byte[] { 0x02, 0x42, 0x21 }; // 1200
                    break;
                case 600:
                    rate = new byte[] { 0x02, 0x42, 0x22 }; // 600
                    break;
                case 300:
                    rate = new byte[] { 0x02, 0x42, 0x23 }; // 300
                    break;
                // Rates not listed, such as 19200, get the same bytes as 9600.
                default:
                    rate = new byte[] { 0x02, 0x42, 0x1E }; // 9600
                    break;
            }

            return rate;
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="data">要显示的数据</param>
        /// <returns>显示指令</returns>
        public byte[] SendData(string data)
        {
            // The command is 3 header bytes, the payload and one 0x0D byte; for "Hi" (2 bytes) the
            // array has 6 bytes: 1B 51 41 48 69 0D. Non-ASCII characters take several UTF-8 bytes
            // each.
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] commandBytes = new byte[4 + dataBytes.Length];
            commandBytes[0] = 0x1B;
            commandBytes[1] = 0x51;
            commandBytes[2] = 0x41;

            // Payload starts at index 3, right after the header.
            for (int i = 0; i < dataBytes.Length; i++)
            {
                commandBytes[i + 3] = dataBytes[i];
            }

            commandBytes[dataBytes.Length + 3] = 0x0D;
            return commandBytes;
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="pole_str">显示的数据</param>
        /// <param name="line">行数</param>
        public void Display(string pole_str, int line = 1)
        {
            // 发送清屏命令
            byte[] clearScreenBytes = this.ClearScreen();

            // 创建串口对象，并设置波特率、数据位、停止位等参数
            var serialPort1 = new SerialPort(this.PolePort, this.PoleRate, Parity.None, 8, StopBits.One);
            if (!serialPort1.IsOpen)
            {
                serialPort1.Open();
            }

            serialPort1.DiscardInBuffer();
            // The clear byte goes out before the framed text.
            serialPort1.Write(clearScreenBytes, 0, 1);
            // The line argument is not used in M2.
            byte[] data = this.SendData(pole_str);
            serialPort1.Write(data, 0, data.Length);
            serialPort1.Dispose();
        }
    }
}

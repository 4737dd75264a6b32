/*
 * Reads weight and barcode from a serial device that answers text commands, and handles its
 * replies in DataReceivedHandler instead of a polling loop. Both constructors open the port with
 * RTS enabled, subscribe the handler and send "read". GetWeight sends "S11\r" and waits 300 ms for
 * the handler to parse a reply into Weight. Replies carrying "S08" fill Barcode the same way.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WeightScaleService
{
    public class Magellan : IWeightScale
    {
        public string Weight { get; set; }
        public string Barcode { get; set; }

        private Common.SerialPortUtil serialPortUtil { get; set; }

        public Magellan(string name, string baud, string par, string dBits, string sBits)
        {
            this.serialPortUtil = new Common.SerialPortUtil(name, baud, par, dBits, sBits);
            serialPortUtil.RTSEnable = true;
            serialPortUtil.OpenPort();
            serialPortUtil.AddDataReceivedEvent(DataReceivedHandler);
            serialPortUtil.WriteData("read");
            // Only this constructor also requests a weight right away.
            serialPortUtil.WriteData("S11\r");
        }

        public Magellan(WeightScaleComModel weightScaleComModel)
        {
            this.serialPortUtil = new Common.SerialPortUtil(weightScaleComModel.Name, weightScaleComModel.Rate, weightScaleComModel.Parity, weightScaleComModel.DataBits, weightScaleComModel.StopBits);
            serialPortUtil.RTSEnable = true;
            serialPortUtil.OpenPort();
            serialPortUtil.AddDataReceivedEvent(DataReceivedHandler);
            serialPortUtil.WriteData("read");
        }

        public string GetWeight()
        {
                      serialPortUtil.WriteData("S11\r");
            // Blocks for 300 ms, then returns whatever Weight holds. That is the previous value if
            // no reply was parsed in that time.
            Task.Delay(300).Wait();
            return Weight;
        }

        public string GetBarcode()
        {
            return this.Barcode;
        }

        public void Exit()
        {
        }

        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // 数据接收处理代码
                SerialPort sp = (SerialPort)sender;
                StringBuilder sbs = new StringBuilder();
                // The 200 ms pause lets later bytes of the reply be buffered before the port is
                // drained.
                System.Threading.Thread.Sleep(200);
                while (sp.BytesToRead > 0)
                {
                    string s = sp.ReadExisting();
                    sbs.Append(s);
                    Common.LogRecorder.WriteLog(s.ToString());
                }


                SplitData(sbs.ToString());
            }
            catch (Exception ex)
            {
                Common.LogRecorder.WriteLog(ex.Message);
            }
        }

        private void SplitData(string data)
        {
            if (data.Contains("S11")) {
                 // Trims trailing CR/LF, takes the text after the first "S11" and divides it by
                 // 100. Example: "S110250\r\n" gives 250 / 100 = 2.5. Text that is not a number
                 // throws, and the handler logs the message.
                 decimal weightVar =  Convert.ToDecimal(data.TrimEnd(new char[] { '\r', '\n' }).Split(new string[]{ "S11"}, StringSplitOptions.None)[1]) / 100;
         
                    this.Weight = weightVar.ToString();
            }
            if (data.Contains("S08"))
            {
                string[] datas = data.TrimEnd(new char[] { '\r', '\n' }).Split(new string[] { "S08" }, StringSplitOptions.None);
                // The barcode is the text after the first "S08", without trailing CR/LF.
                this.Barcode = datas[1];
            }
        }

        public void SetWeight(string weight)
        {
            this.Weight = weight;
        }

        public void SetBarcode(string barcode)
        {
            this.Barcode = barcode;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}

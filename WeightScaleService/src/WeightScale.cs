/*
 * Polls a serial scale from a background task and keeps the first decimal number found in its
 * replies as the current weight. The constructor sets the loop flag, opens the port and starts
 * ReadScale. Each pass sends the request bytes and appends whatever arrived to a buffer; a match
 * on the number pattern stores the number and empties the buffer. GetWeight returns that stored
 * string without touching the port. Exit, also called by Dispose, clears the flag so the loop ends
 * and the task closes the port.
 */
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace WeightScaleService
{
    public class WeightScale : IWeightScale, System.IDisposable
    {

        public Common.SerialPortUtil sp;
        public string com_port;
        string scale_return;
        string scale_return_tmp;
        /// <summary>
        /// True keeps the polling loop running; Run sets it and Exit clears it.
        /// </summary>
        private bool isExit;

        /// <summary>
        /// Request bytes written before every read.
        /// </summary>
        private byte[] bytestosend = new byte[] { 0x57, 0x0D };
        public WeightScale(WeightScaleComModel weightScaleComModel)
        {
            // Set before ReadScale so the loop's first check of the flag passes.
            Run();
            try
            {
                sp = new Common.SerialPortUtil(weightScaleComModel.Name, weightScaleComModel.Rate, weightScaleComModel.Parity, weightScaleComModel.DataBits, weightScaleComModel.StopBits);
                sp.OpenPort();
                ReadScale(sp);
            }
            catch (System.Exception)
            {
               
            }
        }

        public string GetWeight()
        {
            return scale_return;
        }

        public string GetBarcode()
        {
            // This scale reports no barcode, so the result is always null.
            return null;
        }

        public void Run()
        {
            isExit = true;
        }

        public void Exit()
        {
            isExit = false;
        }

        private void ReadScale(Common.SerialPortUtil sp)
        {
             Task.Run(new System.Action(() =>
            {
                try
                {
                    SerialPort serialPort = sp.comPort;
                    while (isExit)
                    {
                        // Write the request, wait 100 ms for the reply, then take whatever text is
                        // buffered.
                        sp.WriteData(bytestosend, 0, bytestosend.Length);
                        Thread.Sleep(100);
                        string s = serialPort.ReadExisting();
                        if (string.IsNullOrEmpty(s))
                        {
                            // On an empty read, pause another 100 ms before the next request.
                            Thread.Sleep(100);
                            continue;
                        }
                        scale_return_tmp += s;
                        // Any text containing a '.' matches; group 1 is the first
                        // digits-dot-digits run. Example: "ST,+0012.50kg" stores "0012.50". Text
                        // without a dot keeps building up in the buffer.
                        string pattern = @"(\d*\.\d*)";
                        var matcher = new Regex(pattern);
                        if (matcher.IsMatch(scale_return_tmp))
                        {
                            var mch = Regex.Match(scale_return_tmp, pattern);
                            // Clearing the buffer also drops anything that followed the number.
                            scale_return_tmp = string.Empty;
                            scale_return = mch.Groups[1].Value;
                        }

                    }
                }
                catch (System.Exception e)
                {
                    Common.LogRecorder.WriteLog(e.Message);
                }
                // Runs once the flag is cleared or an exception has been logged.
                sp.ClosePort();
            }));
        }

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // 数据接收处理代码
                SerialPort serialPort = (SerialPort)sender;
                string pattern;
                while (isExit)
                {
                    try
                    {
                        sp.WriteData(bytestosend, 0, bytestosend.Length);
                        Thread.Sleep(100);
                        string s = serialPort.ReadExisting();
                        System.Console.WriteLine(s);
                        if (string.IsNullOrEmpty(s))
                        {
                            Thread.Sleep(100);
                            continue;
                        }
                        scale_return_tmp += s;
                        pattern = @".*[\r|\n|\r\n](\d*\.\d*)(LB\r\n(.*)\r\u0003)";
                        var matcher = new Regex(pattern);
                        if (matcher.IsMatch(scale_return_tmp))
                        {
                            var mch = Regex.Match(scale_return_tmp, pattern);
                            scale_return_tmp = string.Empty;
                            scale_return = mch.Groups[1].Value;
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Common.LogRecorder.WriteLog(ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.LogRecorder.WriteLog(ex.Message);
            }
            sp.ClosePort();
        }

        public void SetWeight(string weight)
        {
            // The next reply that matches overwrites this value.
            this.scale_return = weight;
        }

        public void SetBarcode(string barcode)
        {
          
        }

        public void Dispose()
        {
            // Stopping the loop lets the background task close the port.
            Exit();
            System.GC.SuppressFinalize(this);
        }
    }
}

/*
 * Reads weight and barcode from a serial device that is queried with a fixed byte request and
 * answers through the data-received event. DataReceivedHandler drains the port and passes the text
 * to SplitData. A weight frame updates Weight at once. Any other text builds up in tmp until a
 * 0x03 character ends it, and then becomes Barcode. GetWeight and GetBarcode both send the same
 * request and wait 300 ms before returning the stored value.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WeightScaleService
{
    public class MagellanCMPT : IWeightScale
    {
        public string Weight { get; set; }
        public string Barcode { get; set; }
		/// <summary>
		/// Holds barcode text across events until its closing 0x03 character arrives.
		/// </summary>
		public string tmp = string.Empty;

        private byte[] bytestosend = new byte[4] { 0x02, 0x31, 0x34, 0x03 };

        private Common.SerialPortUtil serialPortUtil { get; set; }

        public MagellanCMPT(string name, string baud, string par, string dBits, string sBits)
        {
            this.serialPortUtil = new Common.SerialPortUtil(name, baud, par, dBits, sBits);
            serialPortUtil.RTSEnable = true;
            serialPortUtil.OpenPort();
            serialPortUtil.AddDataReceivedEvent(DataReceivedHandler);
            serialPortUtil.WriteData(bytestosend);
        }

        public MagellanCMPT(WeightScaleComModel weightScaleComModel)
        {
            this.serialPortUtil = new Common.SerialPortUtil(weightScaleComModel.Name, weightScaleComModel.Rate, weightScaleComModel.Parity, weightScaleComModel.DataBits, weightScaleComModel.StopBits);
            serialPortUtil.RTSEnable = true;
            serialPortUtil.OpenPort();
            serialPortUtil.AddDataReceivedEvent(DataReceivedHandler);
            serialPortUtil.WriteData(bytestosend);
        }

        public string GetWeight()
        {
            serialPortUtil.WriteData(bytestosend);
            Task.Delay(300).Wait();
            return Weight;
        }

        public string GetBarcode()
        {
            serialPortUtil.WriteData(bytestosend);
            Task.Delay(300).Wait();
            return Barcode;
        }

        public void Exit()
        {
        }

        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                StringBuilder sbs = new StringBuilder();
                // Drains everything buffered. A reply split across events reaches SplitData in
                // pieces.
                while (sp.BytesToRead > 0)
                {
                    string s = sp.ReadExisting();
                    sbs.Append(s);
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

            // Captures digit runs enclosed by non-digits; a run at the very start or end of the
            // data is not captured.
            Regex matcher = new Regex(@"[^0-9]+(\d+)[^0-9]+");
            var matches = matcher.Matches(data);

            if (IsWeightFrame(matches))
            {
                var sv = matches[matches.Count - 1].Groups[1].Value;
           
					decimal temp = 0;
					if ((sv.Length == 7 || sv.Length == 3))
					{
						// Skips the first three characters of the last run: "1440250" gives
						// "0250", and 250 / 100 = 2.5. A three-digit run leaves an empty string,
						// so TryParse fails and Weight is unchanged.
						if ((sv.StartsWith("14") && decimal.TryParse(sv.Substring(3), out temp)))
						{
							var weight = temp / 100;
							this.Weight = weight.ToString();
						}
					}
		
            }
            else
            {
                // Non-weight text is kept until a frame ends with the 0x03 character.
                this.tmp += data;
				if (tmp.EndsWith("\x0003"))
				{
					string pattern = @"[^a-zA-Z0-9]";
					string resultText = Regex.Replace(tmp, pattern, "");
					if (resultText.StartsWith("08"))
                    {
						resultText = resultText.Substring(2);
					}
					if (!string.IsNullOrEmpty(tmp))
					{
						this.Barcode = resultText;
					}
					// Reset so the next barcode starts from empty.
					tmp = string.Empty;
				}
                
            }

        }

        /// <summary>
        /// Checks only the last digit run: it must be 3 or 7 digits long and start with "14".
        /// </summary>
        private static bool IsWeightFrame(MatchCollection matches)
        {
            if (matches.Count == 0) return false;
            var sv = matches[matches.Count - 1].Groups[1].Value;
            return (sv.Length == 7 || sv.Length == 3) && sv.StartsWith("14");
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

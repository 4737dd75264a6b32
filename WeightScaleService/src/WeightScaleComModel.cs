/*
 * Serial port settings, all held as strings, that the scale constructors pass to SerialPortUtil to
 * open the port.
 */
namespace WeightScaleService
{
    public class WeightScaleComModel
    {
        //COM名称
        public string Name { get; set; }

        //波特率
        public string Rate { get; set; }

        //校验算法模型
        public string Parity { get; set; }

        //数据位
        public string DataBits { get; set; }

        //停止位
        public string StopBits { get; set; }
    }
}

/*
 * Names the device terminal, station and operator for a terminal operation, plus an optional
 * terminal tender type.
 */
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 终端操作请求
    /// </summary>
    public class TerminalModel
    {
        public DeviceTerminals Terminal { get; set; }
        public string StationId { get; set; }
        public string OperatorId { get; set; }
        public sbyte? TerminalTenderType { get; set; }
    }
}

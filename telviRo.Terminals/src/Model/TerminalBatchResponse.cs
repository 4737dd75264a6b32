/*
 * Holds the outcome of a terminal batch close: response code, message and batch number.
 */
namespace telviRo.Terminals.Model
{
    /// <summary>
    /// 终端结算应答
    /// </summary>
    [System.Serializable]
    public class TerminalBatchResponse
    {
        /// <summary>
        /// Holds either the terminal's own code or, when the call failed, the numeric error code.
        /// </summary>
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string BatchNumber { get; set; }
    }
}

/*
 * Holds the outcome of a terminal management call as a code and a message.
 */
namespace telviRo.Terminals.Model
{
    /// <summary>
    /// 终端管理应答
    /// </summary>
    [System.Serializable]
    public class TerminalManageResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
    }
}

/*
 * Result of a service call: Success (0) or Fail (1), a message, and any returned data as an
 * object.
 */
namespace telviRo.Model.Common
{
    /// <summary>
    /// 服务处理结果
    /// </summary>
    public class ResultModel
    {
        public ResultTypes Result { get; set; }
        public string Message { get; set; }
        public object ReturnData { get; set; }
    }

    public enum ResultTypes
    {
        Success = 0,
        Fail = 1
    }
}

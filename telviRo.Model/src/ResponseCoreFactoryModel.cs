namespace telviRo.Model
{
    /// <summary>
    /// CoreFactory 的应答: Body 发给请求方, IsMulticast 时发给所有客户端
    /// </summary>
    public class ResponseCoreFactoryModel
    {
        /// <summary>
        /// Body is already text, so callers serialize the payload before setting it.
        /// </summary>
        public string Body { get; set; }
        public bool IsMulticast { get; set; }
    }
}

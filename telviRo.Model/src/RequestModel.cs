namespace telviRo.Model
{
    /// <summary>
    /// 客户端请求: Key 为 Core 下的作业类, Method 为其方法
    /// </summary>
    public class RequestModel
    {
        /// <summary>
        /// Key names a job class and Method one of its methods. Router joins them as "Key.Method".
        /// </summary>
        public string Key { get; set; }
        public string Method { get; set; }
        public string Parameters { get; set; }
        /// <summary>
        /// Body is typed object, so after Newtonsoft deserialization it holds a JToken, not a typed
        /// model.
        /// </summary>
        public object Body { get; set; }
        public string Token { get; set; }
        public string StationId { get; set; }
        public string ShiftId { get; set; }
        public string Recall { get; set; }
        public string EncryptionKey { get; set; }
        public bool IsMulticast { get; set; }

        /// <summary>
        /// Key.Method, 由 CoreFactory 设置
        /// </summary>
        public string Router { get; set; }

        /// <summary>
        /// 已登录的用户, 由 CoreFactory 从 Token 取得
        /// </summary>
        public string UserId { get; set; }
    }
}

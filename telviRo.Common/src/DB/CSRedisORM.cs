using CSRedis;
using telviRo.Common.Helper;

namespace telviRo.Common.DB
{
    /// <summary>
    /// Redis, 连接来自 config.ini 的 [REDIS] Connection
    /// </summary>
    public static class CSRedisORM
    {
        /// <summary>
        /// An empty or missing [REDIS] Connection falls back to the local default port. This field
        /// must stay above the three clients, because static initializers run in text order and the
        /// clients read it when they are built.
        /// </summary>
        private static readonly string Connection = string.IsNullOrEmpty(INIFileHelper.IniReadValue("REDIS", "Connection"))
            ? "127.0.0.1:6379" : INIFileHelper.IniReadValue("REDIS", "Connection");

        /// <summary>
        /// 订单等 (db 0)
        /// </summary>
        public static CSRedisClient DB { get; } = new CSRedisClient(Connection + ",defaultDatabase=0");

        /// <summary>
        /// 挂单 (db 1)
        /// </summary>
        public static CSRedisClient DB_HOLD { get; } = new CSRedisClient(Connection + ",defaultDatabase=1");

        /// <summary>
        /// 待同步数据 (db 2)
        /// </summary>
        public static CSRedisClient DB_SYNC { get; } = new CSRedisClient(Connection + ",defaultDatabase=2");
    }
}

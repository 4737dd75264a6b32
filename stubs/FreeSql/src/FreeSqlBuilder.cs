// Replacement for FreeSql (not served): builder of the linq2db-backed IFreeSql.
namespace FreeSql
{
    public class FreeSqlBuilder
    {
        private string _connectionString;
        private bool _autoSync;

        /// <summary>
        /// dataType is ignored; FreeSql chooses its provider from it.
        /// </summary>
        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            _connectionString = connectionString;
            return this;
        }

        public FreeSqlBuilder UseAutoSyncStructure(bool value)
        {
            _autoSync = value;
            return this;
        }

        public IFreeSql Build() => new FreeSqlOrm(_connectionString, _autoSync);
    }
}

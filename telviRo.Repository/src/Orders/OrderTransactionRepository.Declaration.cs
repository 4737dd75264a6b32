using CSRedis;

using FreeSql;

using Microsoft.VisualBasic;

using Newtonsoft.Json;


using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;


namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
    }
}

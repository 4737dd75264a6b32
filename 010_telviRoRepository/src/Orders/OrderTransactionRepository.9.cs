using CSRedis;

using FreeSql;

using Microsoft.VisualBasic;

using Newtonsoft.Json;


using telviRo.ArgsModel;
using telviRo.Common.DB;
using telviRo.Common.Exceptions;
using telviRo.Common.Helper;
using telviRo.CustomException;
using telviRo.Entity;
using telviRo.Expression;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Models;
using telviRo.Repository.Services;


namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
    }
}

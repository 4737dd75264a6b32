/*
 * Handles lottery transaction records for a single request. The constructor captures the caller's
 * user, station and shift. GetAll pages and filters using query-string parameters, while the write
 * methods stamp station and operator onto the posted LotteryTransactions and save it inside a
 * database transaction. Remove sets status -1 on the linked Transactions row in the same
 * transaction as the delete. Print sends the posted order to a PrinterService for the station and
 * does not touch the database.
 */
using System.Collections.Specialized;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;

namespace telviRo.Repository.Lottery
{
    public class LotteryTransactionRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        /// <summary>
        /// The constructor passes request.Recall straight to ResponseBuilder rather than storing it
        /// in this property.
        /// </summary>
        public String? Recall { get; set; }
        public bool IsLogin { get; set; }
        public string? StationId { get; set; }
        /// <summary>
        /// Copied from the request; only UpdateOrCreate writes it onto the saved record.
        /// </summary>
        public string? ShiftId { get; set; }
        
        public List<string> IgnoreLogin { get; set; } = new();

        public LotteryTransactionRepository(RequestModel request)
        {
            // Runs with IsLogin false and an empty IgnoreLogin, so no method name is rejected at
            // construction.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;
            ShiftId = request.ShiftId;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        public string GetOne(string? id)
        {
            // Unlike GetAll, this lookup does not load Operator; a null from ToOne gives the error
            // response.
            var response = MySqlORM.DB.Select<LotteryTransactions>().Where(item => item.Id == id).ToOne();
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }
        
        public string GetAll()
        {
            DynamicFilterInfo? dynamicFilter = null;
            // Parameters is read as a query string such as "page=2&perpage=20&filter=..."; a
            // missing or non-numeric page becomes 0 and perpage becomes 10.
            NameValueCollection queryParameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            int page = int.TryParse(queryParameters.Get("page"), out var currentPage) ? currentPage : 0;
            int perpage = int.TryParse(queryParameters.Get("perpage"), out var currentPerPage) ? currentPerPage : 10;
            string? filterString = queryParameters.Get("filter");
            // The filter value is JSON for a FreeSql DynamicFilterInfo; malformed JSON makes
            // JsonConvert throw.
            if (filterString != null) dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);

            // Include loads the Operator navigation so each returned row carries its operator.
            var query = MySqlORM.DB.Select<LotteryTransactions>().Include(o => o.Operator);
            // A filter object with no conditions is skipped, leaving the query unrestricted.
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                query.WhereDynamicFilter(dynamicFilter);
            }

            // Counting before Page makes total the number of rows matching the filter across all
            // pages, which WithTotal reports alongside the current page.
            query.Count(out long total);
            // The default page of 0 skips paging and returns every matching row; with page=2 and
            // perpage=20, rows 21 to 40 come back.
            if (page > 0 && perpage > 0) query.Page(page, perpage);
            query.OrderByDescending(c => c.Id);
            List<LotteryTransactions> response = query.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(total).Success(response);
        }
        public string Create()
        {
            // Only the LotteryTransactions part of the posted OrderModel is saved.
            OrderModel order = SerializeData.DeserializeObject<OrderModel>(Data);
            LotteryTransactions? response = null;
            var item = order.LotteryTransactions;
            MySqlORM.DB.Transaction(() =>
            {
                // Station and operator come from the request context and overwrite whatever the
                // body sent.
                item.StationId = StationId;
                item.OperatorId = UserId;
                response = MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(item);
            });
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }
        public string Update()
        {
            // Same steps as Create: station and operator are stamped and InsertOrUpdate saves;
            // neither method sets ShiftId.
            OrderModel order = SerializeData.DeserializeObject<OrderModel>(Data);
            LotteryTransactions? response = null;
            var item = order.LotteryTransactions;
            MySqlORM.DB.Transaction(() =>
            {
                item.StationId = StationId;
                item.OperatorId = UserId;
                response = MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(item);
            });
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string UpdateOrCreate()
        {
            OrderModel order = SerializeData.DeserializeObject<OrderModel>(Data);
            LotteryTransactions? response = null;
            var item = order.LotteryTransactions;
            MySqlORM.DB.Transaction(() =>
            {
                item.StationId = StationId;
                // Only this method stamps the request's shift onto the record.
                item.ShiftId = ShiftId;
                item.OperatorId = UserId;
                response = MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(item);
            });
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string? transactionId)
        {
            // Loaded first so its TransId is known; a missing record returns the error before any
            // write happens.
            var transaction = MySqlORM.DB.Select<LotteryTransactions>().Where(item => item.Id == transactionId).ToOne();
            var response = 0;
            if (transaction == null) return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
            // The status change and the delete run in one database transaction and commit
            // together; response holds only the delete's affected-row count.
            MySqlORM.DB.Transaction(() =>
            {
                // The linked Transactions row is kept but marked with status -1.
                MySqlORM.DB.Update<Entity.Transactions>().Set(o => o.Status == -1).Where(t=>t.Id == transaction.TransId).ExecuteAffrows();
                response = MySqlORM.DB.Delete<LotteryTransactions>().Where(item => item.Id == transactionId).ExecuteAffrows();
            });
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(transactionId);
            }

            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
        public string Print()
        {
            OrderModel order = SerializeData.DeserializeObject<OrderModel>(Data);
           
            // The printer is created for this station, and the posted order is returned unchanged
            // as the success payload.
            PrinterService printer = new(StationId);
            printer.PrintLotteryOutReceipt(order);
            return ResponseBuilder.WithRouter(Router).Success(order);
        }
    }
}

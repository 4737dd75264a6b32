/*
 * Records cash movements made during a board shift and prints a receipt for some kinds of them.
 * Request data copied in the constructor feeds every method. Create stamps a new row with the
 * caller's station, shift and user before saving it through FreeSql. It then looks up the
 * operator's name, wraps the saved row in an OrderModel and hands it to a PrinterService for the
 * station, choosing the receipt by transaction type. GetAll adds optional filtering and paging
 * with a total count, and the rest are single-row reads and writes that return ResponseBuilder
 * strings.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using telviRo.Common.Extensions;
using FreeSql.Internal.Model;
using telviRo.Common.Helper;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Common;
using telviRo.Repository.Services;
using System.Diagnostics.Metrics;

namespace telviRo.Repository.Board
{
    public class ShiftTransactionRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public string StationId { get; set; }
        /// <summary>
        /// ShiftId comes from the request and is written onto each row that Create saves.
        /// </summary>
        public string ShiftId { get; set; }

        public bool IsLogin { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public ShiftTransactionRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters; 
            UserId = request.UserId;
            ShiftId = request.ShiftId;
            // StationId falls back to an empty string, so Create and PrinterService get an empty
            // id rather than null when the request has none.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        public string GetOne(string id)
        {
            var result = MySqlORM.DB.Select<BoardShiftTansactions>()
                .Where(item => item.Id == id)
                .ToOne();

            if (result != null)
            {
                var response = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
                return response;
            }


            return ResponseBuilder
            .WithRouter(Router)
            .Error("Get Item Failed");
        }

        public string GetAll()
        {

            DynamicFilterInfo dynamicFilter = null;
            var queryData = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // page falls back to 0 when it is missing or not a number, and 0 turns paging off
            // below.
            var page = int.TryParse(queryData.Get("page"), out int result) ? result : 0;
            // A missing perpage also means no paging, but a value that is present and not a whole
            // number makes int.Parse throw out of the method.
            var perpage = queryData.Get("perpage") == null ? 0 : int.Parse(queryData.Get("perpage"));

            // The select builder is modified in place by the calls below, so their return values
            // need not be kept; each row comes with its related User.
            var rows = MySqlORM.DB.Select<BoardShiftTansactions>().Include(u => u.User);
            string filter = queryData.Get("filter");
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                rows.WhereDynamicFilter(dynamicFilter);
            }

            // The total is counted after filtering but before paging, so it covers every matching
            // row. For example, 45 matching rows with page=2 and perpage=20 return rows 21 to 40
            // with a total of 45.
            rows.Count(out var total);
            if (page > 0 && perpage > 0)
                rows.Page(page, perpage);
            // Rows come back oldest first by creation time.
            rows.OrderBy(c => c.CreatedAt);
            List<BoardShiftTansactions> result_rows = rows.ToList();

            var response = ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(result_rows);
            return response;
        }

        public string Create()
        {
            var item = SerializeData.DeserializeObject<BoardShiftTansactions>(Data);

            // These four values come from the request context and overwrite whatever the body
            // held, so body values for them are ignored.
            item.StationId = StationId;
            item.ShiftId = ShiftId;
            item.UserId = UserId;
            item.Status = 1;

            var result = MySqlORM.DB.GetRepository<BoardShiftTansactions>().InsertOrUpdate(item);

            // The operator is looked up by the request's user id; a missing user leaves
            // OperatorName null rather than failing the call.
            var user = MySqlORM.DB.Select<Users>().Where(u => u.Id == UserId).ToOne();
            var order = new OrderModel
            {

                Order = new OrderListModel()
            };

            order.Order.StationId = StationId;

            // PayoutReport refers to the saved row itself, so setting OperatorName below, before
            // printing, also shows on the receipt and in the response.
            order.PayoutReport = result;

            if (result != null)
            {
                result.OperatorName = user?.Name;
                PrinterService printerService = new PrinterService(this.StationId);
                // Only the SafeDrop and CashPayout types print a receipt; any other type is saved
                // and returned without one.
                if (result.Type == (int)ShiftTransactionType.SafeDrop)
                {

                    printerService.PrintSafeDropReceipt(order);
                }
                if (result.Type == (int)ShiftTransactionType.CashPayout)
                {
                    printerService.PrintCashPayoutReceipt(order);

                }

                // A printer failure would throw before this point, so a success response means
                // printing, where it applied, did not throw.
                var response = ResponseBuilder
              .WithRouter(Router)
              .Success(result);
                return response;
            }

            return ResponseBuilder
            .WithRouter(Router)
            .Error("Create Failed");

        }
        public string Update()
        {

            var item = SerializeData.DeserializeObject<BoardShiftTansactions>(Data);

            var result = MySqlORM.DB.Update<BoardShiftTansactions>()
                .SetSource(item)
                .ExecuteAffrows();

            if (result > 0)
            {
                var response = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
                return response;
            }

            return ResponseBuilder
                .WithRouter(Router)
                .Error("Update Failed");

        }
        public string UpdateOrCreate()
        {
            var item = SerializeData.DeserializeObject<BoardShiftTansactions>(Data);

            var result = MySqlORM.DB.GetRepository<BoardShiftTansactions>().InsertOrUpdate(item);

            if (result != null)
            {
                var response = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
                return response;
            }

            return ResponseBuilder
                .WithRouter(Router)
                .Error("UpdateOrCreate Failed");

        }
        public string Remove(string id)
        {
            var result = MySqlORM.DB.Delete<BoardShiftTansactions>()
                .Where(item => item.Id == id)
                .ExecuteAffrows();

            if (result > 0)
            {
                var response = ResponseBuilder
                    .WithRouter(Router)
                    .Success(id);
                return response;
            }

            return ResponseBuilder
                .WithRouter(Router)
                .Error("Remove Failed");

        }
    }
}

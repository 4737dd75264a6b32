/*
 * Keeps staff time-clock records. Clocking in creates a row for the requesting user. Clocking out
 * stamps the end time, works out the hours worked and prints a time-clock receipt for the station.
 * The constructor copies the request's body, query string, user and station into properties that
 * every method reads, and one ResponseBuilder turns each result into a string. GetAll returns a
 * filtered, paged list with a total, and GetAllByUser groups the filtered rows under each user's
 * id. ClockOut expects the id of a row created by ClockIn, since it reads that row's ClockIn
 * value.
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
using System.Runtime.ConstrainedExecution;

namespace telviRo.Repository.Board
{
    public class TimesheetRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public string StationId { get; set; }

        public bool IsLogin { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public TimesheetRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // An absent station becomes an empty string, so the PrinterService in ClockOut gets a
            // non-null id.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        public string GetOne(string id)
        {
            var result = MySqlORM.DB.Select<BoardTimesheets>()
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
            var page = int.TryParse(queryData.Get("page"), out int result) ? result : 0;
            // Unlike page, perpage defaults to 10, but paging still applies only once a positive
            // page is given.
            var perpage = int.TryParse(queryData.Get("perpage"), out int perpageResult) ? perpageResult : 10;
            string filter = queryData.Get("filter");
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            // The select builder is changed in place by the filter, paging and ordering calls, so
            // their return values need not be kept.
            var predicate = MySqlORM.DB.Select<BoardTimesheets>().Include(u => u.User);
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                predicate.WhereDynamicFilter(dynamicFilter);
            }

            // Counting happens before paging, so the total is every row that passes the filter.
            // For example, 23 matching rows with page=3 and perpage=10 return rows 21 to 23 with a
            // total of 23.
            predicate.Count(out var total);
            if (page > 0 && perpage > 0)
                predicate.Page(page, perpage);

            // Rows are ordered by clock-in time, earliest first.
            predicate.OrderBy(c => c.ClockIn);
            List<BoardTimesheets> result_rows = predicate.ToList();
            
            var response = ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(result_rows);
            return response;
        }

        /// <summary>
        /// Builds a dictionary from each user's id to that user's timesheets by running one query
        /// per user with the same filter, so a user with no matching rows still appears with an
        /// empty list.
        /// </summary>
        public string GetAllByUser()
        {
            DynamicFilterInfo dynamicFilter = null;
            var queryData = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var page = int.TryParse(queryData.Get("page"), out int result) ? result : 0;
            var perpage = int.TryParse(queryData.Get("perpage"), out int perpageResult) ? perpageResult : 10;
            string filter = queryData.Get("filter");

            // All users are loaded without any filter, so the number of timesheet queries below
            // equals the number of users.
            var users = MySqlORM.DB.Select<Users>().ToList();

            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            var response = new Dictionary<string, dynamic>();
            foreach (var user in users)
            {
                var predicate = MySqlORM.DB.Select<BoardTimesheets>().Include(u => u.User);
                if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
                {
                    predicate.WhereDynamicFilter(dynamicFilter);
                }
                // The per-user condition is added alongside the shared filter, so each list holds
                // only that user's rows.
                predicate.Where(t => t.UserId == user.Id);

                predicate.OrderBy(c => c.ClockIn);
                List<BoardTimesheets> result_rows = predicate.ToList();

                response.Add(user.Id, result_rows);
            }
            return ResponseBuilder
            .WithRouter(Router)
            .Success(response);
        }

        public string Create()
        {
            var item = SerializeData.DeserializeObject<BoardTimesheets>(Data);

            // InsertOrUpdate saves by primary key and returns the saved entity, which becomes the
            // response payload.
            var result = MySqlORM.DB.GetRepository<BoardTimesheets>().InsertOrUpdate(item);

            if (result != null)
            {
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

            var item = SerializeData.DeserializeObject<BoardTimesheets>(Data);

            // SetSource matches the row by the item's primary key; zero affected rows, as for an
            // unknown id, gives "Update Failed".
            var result = MySqlORM.DB.Update<BoardTimesheets>()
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
            var item = SerializeData.DeserializeObject<BoardTimesheets>(Data);

            var result = MySqlORM.DB.GetRepository<BoardTimesheets>().InsertOrUpdate(item);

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
            // Deletes by id; zero affected rows means nothing matched, which gives "Remove
            // Failed".
            var result = MySqlORM.DB.Delete<BoardTimesheets>()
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

        public string ClockIn()
        {
            // The user comes from the request's UserId rather than the body, so the row is opened
            // for the caller; an unknown user falls through to the error response.
            var user = MySqlORM.DB.Select<Users>().Where(u => u.Id == UserId).ToOne();
            if (user != null)
            {
                // A new row starts with only ClockIn set and Status 1; ClockOut and TotalHours are
                // left for ClockOut to fill in.
                var timesheets = new BoardTimesheets
                {
                    UserId = user.Id,
                    OperatorName = user.Name,
                    ClockIn = DateTime.Now,
                    Status = 1
                };
                var result = MySqlORM.DB.GetRepository<BoardTimesheets>().InsertOrUpdate(timesheets);

                if(result != null)
                {
                    var response = ResponseBuilder
                   .WithRouter(Router)
                   .Success(result);
                    return response;
                }

            }

            return ResponseBuilder
            .WithRouter(Router)
            .Error("Create Failed");
        }
        public string ClockOut(string id)
        {
            // The end time is written first and the row is read back afterwards, so the hours
            // below use the stored ClockOut. An unknown id updates nothing, and the read then
            // returns null.
            MySqlORM.DB.Update<BoardTimesheets>().Set(a => a.ClockOut == DateTime.Now).Where(a => a.Id == id).ExecuteAffrows();
            var result = MySqlORM.DB.Select<BoardTimesheets>().Where(a => a.Id == id).ToOne();
            if (result == null)
                return ResponseBuilder.WithRouter(Router).Error("Create Failed");

            // Duration makes the span non-negative whichever time is later; the cast requires
            // ClockOut to hold a value by now.
            var timespan = result.ClockIn.Subtract((DateTime)result.ClockOut).Duration();

            // Hours are rounded to two places, halves away from zero, and kept as text: 08:00 to
            // 16:20 is 8.333 hours, giving "8.33". The value is set on the loaded object for the
            // receipt and response; this method does not write it to the table.
            result.TotalHours = Math.Round(timespan.TotalHours, 2, MidpointRounding.AwayFromZero).ToString();

            var order = new OrderModel
            {
                Order = new OrderListModel()
            };

            order.Order.StationId = StationId;

            // The timesheet, with its computed TotalHours, travels in the OrderModel handed to the
            // printer, and the station id is set on Order.
            order.Timesheets = result;

            if (result != null)
            {
                // A PrinterService is made for this request's station on each call, and printing
                // happens before the response is built, so a printer exception leaves the method
                // without any response.
                PrinterService printerService = new PrinterService(this.StationId);
                printerService.PrintTimeClockReceipt(order);
                var response = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
                return response;
            }

            return ResponseBuilder
            .WithRouter(Router)
            .Error("Create Failed");
        }
    }
}

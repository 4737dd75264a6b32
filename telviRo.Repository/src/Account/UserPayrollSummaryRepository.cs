/*
 * Serves create, read, update and delete calls for payroll batch records, and builds new payroll
 * batches from timesheets; every method returns the string that a response builder produces. The
 * constructor copies the request's body, routing, query parameters and identity fields into
 * properties. The methods then read Data (a serialized body) or Parameters (a URL query string)
 * from those properties, and only the id-based calls take an argument. GeneratePayroll totals
 * worked minutes per active user, writes one payroll row per user salary under a newly inserted
 * batch, and then rewrites that batch with the summed pay and hours. Remove deletes a batch
 * together with its payroll rows.
 */
using FreeSql.Internal;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using telviRo.LicenseBase;
using telviRo.Model;
using telviRo.Repository.Common;
using Model = telviRo.Model;
using telviRo.Entity;
namespace telviRo.Repository.Account
{
    public class UserPayrollSummaryRepository
    {
        /// <summary>
        /// Built once in the constructor with the recall value and station, and reused by every
        /// method; each method adds the router before building the result.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body as text, which Create, Update and UpdateOrCreate deserialize into a
        /// payroll batch.
        /// </summary>
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        /// <summary>
        /// URL-style query string; GetAll reads page, perpage and filter from it, and
        /// GeneratePayroll reads only filter.
        /// </summary>
        public string? Parameters { get; set; }
        public string? Recall { get; set; }
        public bool IsLogin { get; set; }
		public List<string> IgnoreLogin { get; set; } = new List<string>();
        public string StationId { get; set; }
        public UserPayrollSummaryRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            this.Data = request.Body?.ToString();
            this.Key = request.Key;
            this.Token = request.Token;
            this.Router = request.Router;
            this.Parameters = request.Parameters;
            this.UserId = request.UserId;
            // Defaults to an empty string so the response builder never gets a null station.
            this.StationId = request.StationId ?? string.Empty;

            this.ResponseBuilder = new ResponseBuilder();
            this.ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(this.StationId);
        }
        public string GetOne(string id)
        {
            var result = DB.Select<UserPayrollLists>().Where(item => item.Id == id).ToOne();
            if (result != null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(result);
            }
            return this.ResponseBuilder.WithRouter(this.Router).Error("Get Item Failed");
        }
        public string GetAll()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection query = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            // A missing or non-numeric page leaves pageNum at 0, which turns paging off below and
            // returns every matching row.
            int.TryParse(query.Get("page"), out int pageNum);
            int pageSize = int.TryParse(query.Get("perpage"), out int perPage) ? perPage : 10;
            // The filter is a JSON-encoded dynamic filter; when it is absent, no filter is
            // applied.
            var requestFilter = query.Get("filter");
            
            if (requestFilter != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(requestFilter);

            var dbResult = DB.Select<UserPayrollLists>();
            if (filter != null && filter.Filters.Count > 0)
            {
                dbResult.WhereDynamicFilter(filter);
            }
            // Counts before paging, so total is the number of all matching rows and not just the
            // rows on the requested page.
            dbResult.Count(out long total);
            if (pageNum > 0 && pageSize > 0)
                dbResult.Page(pageNum, pageSize);

            dbResult.OrderByDescending(c => c.Id);
            var result = dbResult.ToList();
            return this.ResponseBuilder.WithRouter(this.Router).WithTotal(total).Success(result);
        }
        public string Create()
        {
            var request = SerializeData.DeserializeObject<UserPayrollLists>(Data);
            // Returns the saved entity; the null check below is the only failure case handled
            // here.
            var response = DB.GetRepository<UserPayrollLists>().InsertOrUpdate(request);
            if (response != null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(response);
            }
            return this.ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
        }
        public string Update()
        {
            var request = SerializeData.DeserializeObject<UserPayrollLists>(Data);
            // Fails with an error unless at least one row was changed.
            var response = DB.Update<UserPayrollLists>().SetSource(request).ExecuteAffrows();
            if (response > 0)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(response);
            }
            return this.ResponseBuilder.WithRouter(this.Router).Error("Update Failed");
        }
        public string UpdateOrCreate()
        {
            var request = SerializeData.DeserializeObject<UserPayrollLists>(Data);
            var response = DB.GetRepository<UserPayrollLists>().InsertOrUpdate(request);
            if (response != null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(response);
            }
            return this.ResponseBuilder.WithRouter(this.Router).Error("UpdateOrCreate Failed");
        }
        public string Remove(string id)
        {
            int response = 0;
            // Loads the batch first so its Id is known for deleting the payroll rows; if no batch
            // is found, response stays 0 and the call returns an error.
            var batch = DB.Select<UserPayrollLists>().Where(item => item.Id == id).ToOne();
            if (batch != null)
            {
                // Both deletes run in one transaction, so the batch and its payroll rows are
                // removed together.
                DB.Transaction(() => {
                    response = DB.Delete<UserPayrollLists>().Where(item => item.Id == id).ExecuteAffrows();
                    DB.Delete<UserPayrolls>().Where(item => item.BatchId == batch.Id).ExecuteAffrows();
                });
            }
            if (response > 0)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(id);
            }
            return this.ResponseBuilder.WithRouter(this.Router).Error("Remove Failed");
        }
        public string GeneratePayroll()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection query = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            var requestFilter = query.Get("filter");
            string dateRanges = null;
            // The same filter decides which timesheets are loaded and supplies the date range that
            // is stored on the batch.
            if (requestFilter != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(requestFilter);
            var dbTimeSheet = DB.Select<BoardTimesheets>();
            if (filter != null && filter.Filters.Count > 0)
            {
                dbTimeSheet.WhereDynamicFilter(filter);
            }

            var timesheets = dbTimeSheet.ToList();

            foreach (var filterItem in filter?.Filters ?? new List<DynamicFilterInfo>())
            {
                // Only a ClockIn date-range filter feeds dateRanges; the comma-separated value is
                // parsed into dates and joined with a dash.
                if (filterItem.Field == "ClockIn" && filterItem.Operator == DynamicFilterOperator.DateRange)
                {
                    if (!String.IsNullOrEmpty(filterItem.Value.ToString()))
                    {
                        var dates = filterItem.Value.ToString().Split(',').Select(DateTime.Parse).ToList();
                        dateRanges = string.Join("-", dates.ToArray());
                    }
                }
            }
            var response = new Dictionary<string, object>();
            // Only users with Status 1 are paid, and their salary rows are loaded in the same
            // query.
            var users = DB.Select<Users>()
                .Where(u => u.Status == 1)
                .IncludeMany(s => s.Salaries)
                .ToList();
            DB.Transaction(() =>
            {
                // A placeholder batch with zero totals is saved first, so its generated Id can be
                // stored as BatchId on each payroll row; the batch is rewritten with the real
                // totals at the end.
                UserPayrollLists userPayrollLists = new UserPayrollLists() { Amount = 0, Hours = 0 };
                var batchPayroll = DB.GetRepository<UserPayrollLists>().InsertOrUpdate(userPayrollLists);

                decimal totalPayroll = 0;

                double totalHours = 0;
                foreach (var user in users)
                {
                    // Holds minutes, not hours; it is divided by 60 wherever hours are needed.
                    double userHours = 0;
                    // Timesheets are already loaded and filtered by the query; this step also
                    // keeps only the user's own rows with Status 1.
                    var timeSheets = timesheets
                        .Where(t => t.UserId == user.Id)
                        .Where(u => u.Status == 1).ToList();
                    
                    foreach (var timeSheet in timeSheets)
                    {
                        // Open shifts with no clock-out add no time, but they still appear in the
                        // serialized Detail.
                        if (timeSheet.ClockOut == null)
                            continue;
                        var workDurationMinutes = timeSheet.ClockOut.Value.Subtract(timeSheet.ClockIn).TotalMinutes;
                        userHours += workDurationMinutes;
                    }
                    // Each user's hours are rounded to two places once, however many salaries the
                    // user has. A user with no salaries adds hours to the batch but no pay.
                    totalHours += Math.Round(userHours/60, 2, MidpointRounding.AwayFromZero);
                    // Example: shifts of 90 and 45 minutes give 135 minutes, so Days is 0, Hour is
                    // 2 and Minutes is 15.
                    TimeSpan workDuration = TimeSpan.FromMinutes(userHours);

                    var userPayRoll = new List<object>();
                    foreach (var userSalary in user.Salaries)
                    {
                        var userDetail = new Dictionary<string, object>();
                        // Continuing that example, 135 / 60 = 2.25 hours, and at a rate of 20 this
                        // gives 45.00. Each salary row pays the full hours at its own rate.
                        decimal userPayroll = Math.Round((decimal)userHours / 60, 2, MidpointRounding.AwayFromZero) * userSalary.Rate;

                        userDetail.Add("Name", user.Name);
                        userDetail.Add("Days", workDuration.Days);
                        userDetail.Add("Hour", workDuration.Hours);
                        userDetail.Add("Minutes", workDuration.Minutes);
                        userDetail.Add("Pay Rate", userSalary.Rate);
                        userDetail.Add("Pay", userPayroll);

                        userPayRoll.Add(userDetail);
                        // Writes one payroll row per salary, linked to the batch, with the user's
                        // timesheets stored as JSON.
                        var payRoll = new UserPayrolls
                        {
                            UserId = user.Id,
                            BatchId = batchPayroll.Id,
                            SalaryRate = userSalary.Rate,
                            Hours = Math.Round((decimal)userHours / 60, 2, MidpointRounding.AwayFromZero),
                            Total = userPayroll,
                            Detail = JsonConvert.SerializeObject(timeSheets)
                        };
                        DB.GetRepository<UserPayrolls>().Insert(payRoll);
                        totalPayroll += userPayroll;
                    }
                    // The response maps each user id to that user's list of salary breakdowns.
                    response.Add($"{user.Id}", userPayRoll);
                }
                // Uses the placeholder's Id, so InsertOrUpdate overwrites that batch with the date
                // range and the summed pay and hours.
                userPayrollLists = new UserPayrollLists()
                {
                    Id = batchPayroll.Id,
                    DateRange = dateRanges,
                    Amount = totalPayroll,
					Hours = Math.Round((decimal)totalHours, 2, MidpointRounding.AwayFromZero)
				};
                DB.GetRepository<UserPayrollLists>().InsertOrUpdate(userPayrollLists);
            });

            if (response != null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(response);
            }
            return this.ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
        }
    }
}

/*
 * Serves order-batch report requests. The constructor copies the incoming request's body,
 * credentials, router, query parameters and station into properties, and prepares a
 * ResponseBuilder bound to the request's recall value and station. GetBatches and
 * GetBatcheNotifications parse an optional JSON filter from the Parameters query string, run it
 * against the batch or notification table, and return the rows through that shared builder tagged
 * with Router. SetBatcheNotifications marks one notification read by its numeric id. Every public
 * method returns the builder's string output, so the constructor must have set the builder first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Reports.Terminals
{
    public class ReportTerminalRepository
    {
        /// <summary>
        /// Created once in the constructor and reused by each method, so the station and recall set
        /// there carry into every response.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string> { };
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public bool IsLogin { get; set; } = false;
        public string? StationId { get;  set; }

        public ReportTerminalRepository(RequestModel request)
        {
            // Throws when IsLogin is false and the request's method, with null treated as empty,
            // appears in IgnoreLogin.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // StationId is never left null here, so SetStation below receives an empty string
            // rather than null.
            StationId = request.StationId??string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
           
        }
        public string GetBatches()
        {
            DynamicFilterInfo? fi = null;
            // Parameters is read as a URL query string, e.g. "filter={...}&page=1", and only the
            // filter key is used.
            System.Collections.Specialized.NameValueCollection? parameters = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string? filter = parameters.Get("filter");
            if (filter != null)
                fi = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            var query = MySqlORM.DB.Select<telviRo.Entity.OrderBatches>();
            // A filter whose Filters list is empty leaves the query unrestricted, so every batch
            // is returned.
            if (fi != null && fi.Filters.Count > 0)
            {
                query.WhereDynamicFilter(fi);
            }

            var Data = query.ToList();
            List<OrderBatches> result = new List<OrderBatches>();
            foreach (var item in Data)
            {
                // Operator and Terminal are filled by one extra query per batch, and only when the
                // matching id is non-empty.
                if (!string.IsNullOrEmpty(item.OperatorId))
                    item.Operator = MySqlORM.DB.Select<Users>().Where(r => r.Id == item.OperatorId).ToOne();
                if (!string.IsNullOrEmpty(item.TerminalId))
                    item.Terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(r => r.Id == item.TerminalId).ToOne();

                result.Add(item);
            }
            var response = ResponseBuilder.WithRouter(Router)
                                            .Success(result);
            return response;
        }

        public string GetBatcheNotifications()
        {
            DynamicFilterInfo? fi = null;
            System.Collections.Specialized.NameValueCollection? parameters = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string? filter = parameters.Get("filter");
            if (filter != null)
                fi = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            var query = MySqlORM.DB.Select<telviRo.Entity.OrderBatchNotifications>();
            if (fi != null && fi.Filters.Count > 0)
            {
                query.WhereDynamicFilter(fi);
            }

            var Data = query.ToList();
            var response = ResponseBuilder.WithRouter(Router)
                                            .Success(Data);
            return response;
        }

        public string SetBatcheNotifications(string id)
        {
            

            var result = MySqlORM.DB.Update<telviRo.Entity.OrderBatchNotifications>()
            .Set(f => f.IsRead, 1)
            .Where(f => f.Id == uint.Parse(id))
            .ExecuteAffrows();
            
            // result is the affected row count, e.g. 0 when no notification has that id.
            var response = ResponseBuilder.WithRouter(Router)
                                            .Success(result);
            
            return response;
        }
    }
}

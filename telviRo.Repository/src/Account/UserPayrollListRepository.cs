/*
 * Serves create, read, update and delete requests for UserPayrolls rows through the shared FreeSql
 * instance in MySqlORM.DB. The constructor copies the request's body, query string, router and
 * station into properties. Every method then reads those properties instead of taking arguments,
 * apart from the id given to GetOne and Remove. Each outcome becomes a string through the one
 * ResponseBuilder made in the constructor, which already carries the request's recall value and
 * station.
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

namespace telviRo.Repository.Account
{
    public class UserPayrollListRepository
    {
        /// <summary>
        /// Built once per request in the constructor; each method adds the router to it and then a
        /// success payload or an error message.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; } 
        public string Data { get; set; } 
        public string Key { get; set; } 
        public string Token { get; set; } 
        public string UserId { get; set; } 
        public string Router { get; set; } 
        public string Parameters { get; set; } 
        public string Recall { get; set; } 
        public bool IsLogin { get; set; }
        public string StationId { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public UserPayrollListRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId;
            ResponseBuilder = new ResponseBuilder();
            // Recall falls back to an empty string so the builder is not handed null for it; the
            // station is passed on exactly as the request gave it.
            ResponseBuilder.SetRecall(request.Recall??string.Empty).SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // ToOne yields null when no row has this id, which sends the call to the error branch
            // below.
            var result = MySqlORM.DB.Select<UserPayrolls>()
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
            // Parameters is parsed as a URL query string; a null value is treated as empty, so no
            // filter key is found and every row is returned.
            var queryData = HttpUtility.ParseQueryString(Parameters??string.Empty);
            string filter = queryData.Get("filter");
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var predicate = MySqlORM.DB.Select<UserPayrolls>();
            // The select builder is changed in place, so the results of Include and
            // OrderByDescending need not be kept; each row comes with its related User, in
            // descending Id order.
            predicate.Include(u=>u.User).OrderByDescending(p => p.Id);   
            // A filter whose Filters list is empty is skipped rather than applied.
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                predicate.WhereDynamicFilter(dynamicFilter);
            }
            // There is no paging here: all matching rows are loaded into one list.
            List<UserPayrolls> result_rows = predicate.ToList();

            var response = ResponseBuilder
            .WithRouter(Router)
            .Success(result_rows);
            return response;
        }

        public string Create()
        {
            var item = SerializeData.DeserializeObject<UserPayrolls>(Data);

            // InsertOrUpdate decides by primary key whether to insert or update, so Create and
            // UpdateOrCreate behave the same for the same body.
            var result = MySqlORM.DB.GetRepository<UserPayrolls>().InsertOrUpdate(item);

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

            var item = SerializeData.DeserializeObject<UserPayrolls>(Data);

            // SetSource updates the row whose primary key matches the deserialized item and writes
            // its column values; zero affected rows, as for an unknown id, gives the error
            // response.
            var result = MySqlORM.DB.Update<UserPayrolls>()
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
            var item = SerializeData.DeserializeObject<UserPayrolls>(Data);

            var result = MySqlORM.DB.GetRepository<UserPayrolls>().InsertOrUpdate(item);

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
            var result = MySqlORM.DB.Delete<UserPayrolls>()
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

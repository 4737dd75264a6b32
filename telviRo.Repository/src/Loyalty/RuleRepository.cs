/*
 * Serves loyalty rules for one request, mapping each action method onto one LoyaltyRules query or
 * write through MySqlORM.DB and wrapping the outcome with a response builder. The constructor sets
 * what the methods share: the body text in Data for the writes, Router for every response, and the
 * builder's recall and station values. Reads take no paging or filter options and load no related
 * data. Writes report failure through Error when InsertOrUpdate returns null or an update or
 * delete changes no rows.
 */
using System;
using System.Collections.Generic;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;

namespace telviRo.Repository.Loyalty
{
    public class RuleRepository
    {
        /// <summary>
        /// Configured once with recall and station and reused by every method.
        /// </summary>
        private Common.ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public bool IsLogin { get; set; } = false;
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public string StationId { get; set; }
        public RuleRepository(telviRo.Model.RequestModel request)
        {
            // Throws InvalidOperationException ahead of all assignments when the Method is listed
            // in IgnoreLogin and IsLogin is false; a null Method compares as empty.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? "")) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A missing station reaches SetStation as an empty string.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new Common.ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // A missing id makes ToOne return null, which selects the error response.
            var result = MySqlORM.DB.Select<LoyaltyRules>()
                .Where(item => item.Id == id)
                .ToOne();
            if (result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string GetAll()
        {
            // All rules, unpaged and unfiltered; no rows still gives Success with an empty list.
            var result = MySqlORM.DB.Select<LoyaltyRules>()
                .ToList();
            return ResponseBuilder.WithRouter(Router).Success(result);
        }

        public string Create()
        {
            var option = SerializeData.DeserializeObject<LoyaltyRules>(Data);
            // InsertOrUpdate inserts for a new primary key and updates an existing one, so this
            // method and UpdateOrCreate act the same on the same body.
            var result = MySqlORM.DB.GetRepository<LoyaltyRules>().InsertOrUpdate(option);
            if (result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        public string Update()
        {
            var option = SerializeData.DeserializeObject<LoyaltyRules>(Data);
            // Matches on the primary key of the body's entity and returns the affected-row count;
            // a count of 0 results in an error.
            var result = MySqlORM.DB.Update<LoyaltyRules>().SetSource(option).ExecuteAffrows();
            if (result > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            var option = SerializeData.DeserializeObject<LoyaltyRules>(Data);
            var result = MySqlORM.DB.GetRepository<LoyaltyRules>().InsertOrUpdate(option);
            if (result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // Removes by id; success returns the id, and an unknown id deletes nothing and reports
            // an error.
            var result = MySqlORM.DB.Delete<LoyaltyRules>().Where(item => item.Id == id).ExecuteAffrows();
            if (result > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }
}

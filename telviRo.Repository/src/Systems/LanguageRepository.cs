/*
 * Manages SystemLanguages rows the same way as the other system repositories, turning each
 * database result into a ResponseBuilder string. After each create, update, upsert or delete it
 * starts InitialRepository.CacheService on a background task. That refresh starts whether or not
 * the write changed a row, and it is not awaited, so the response can return before the cache
 * reflects the change. SortItems rewrites only the Sort column of the posted items and starts no
 * refresh.
 */
using FreeSql;
using System;
using telviRo.Repository.Common;
using System.Threading.Tasks;
using System.Collections.Generic;
using telviRo.Common;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Common.Helper;
using telviRo.Common.DB;

namespace telviRo.Repository.Systems
{
    public class LanguageRepository
    {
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

        /// <summary>
        /// No login check is made here, unlike the module and dictionary repositories; the request
        /// fields are copied as they are.
        /// </summary>
        public LanguageRepository(RequestModel request)
        {
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // Looks the row up by primary key; a missing Id gives null and the error response.
            SystemLanguages item = MySqlORM.DB.Select<SystemLanguages>().Where(item => item.Id == id).ToOne();
            if (item != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(item);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string GetAll()
        {
            var items = MySqlORM.DB.Select<SystemLanguages>().ToList();
            return ResponseBuilder.WithRouter(Router).Success(items);
        }

        public string Create()
        {
            SystemLanguages systemLanguages = SerializeData.DeserializeObject<SystemLanguages>(Data);
            // A body whose Id already exists updates that row, so Create and UpdateOrCreate act
            // the same for a single entity.
            var result = MySqlORM.DB.GetRepository<SystemLanguages>().InsertOrUpdate(systemLanguages);
            // The refresh is queued before the result is checked, so it also runs when the write
            // returned no entity.
            Task.Run(() =>
            {
                InitialRepository.CacheService();
            });
            if (result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        public string Update()
        {
            SystemLanguages systemLanguages = SerializeData.DeserializeObject<SystemLanguages>(Data);
            // Returns the affected row count; 0 means no row matched the posted Id.
            var result = MySqlORM.DB.Update<SystemLanguages>().SetSource(systemLanguages).ExecuteAffrows();
            Task.Run(() =>
            {
                InitialRepository.CacheService();
            });
            if (result > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            // Takes a single entity, not a list as the dictionary repository's UpdateOrCreate
            // does.
            SystemLanguages systemLanguages = SerializeData.DeserializeObject<SystemLanguages>(Data);
            var result = MySqlORM.DB.GetRepository<SystemLanguages>().InsertOrUpdate(systemLanguages);

            Task.Run(() =>
            {
                InitialRepository.CacheService();
            });
            if (result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // The cache refresh below starts even when nothing was deleted.
            var result = MySqlORM.DB.Delete<SystemLanguages>().Where(item => item.Id == id).ExecuteAffrows();
            Task.Run(() =>
            {
                InitialRepository.CacheService();
            });
            if (result > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

        public string SortItems()
        {
            // Each posted item needs at least Id and Sort, and each gets one UPDATE that sets only
            // Sort: items {A,1} and {B,2} issue two updates. The response is success(true) however
            // many rows matched.
            var items = SerializeData.DeserializeObject<List<SystemLanguages>>(Data);
            foreach (var item in items)
            {
                MySqlORM.DB.Update<SystemLanguages>(item.Id).Set(m => m.Sort, item.Sort).ExecuteAffrows();
            }
            string result = ResponseBuilder.WithRouter(Router).Success(true);
            return result;
        }

    }
}

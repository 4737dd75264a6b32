/*
 * Serves create, read, update and delete calls on MenuLanguage rows for one request. The
 * constructor copies the request's fields and prepares a ResponseBuilder that carries the recall
 * and station values. Each method then runs one FreeSql operation on the shared MySqlORM.DB
 * instance and turns the outcome into a response string. A found entity, a row count or an id goes
 * back through Success, while a null or zero result becomes an Error with a fixed message. No
 * method here reads Key, Token or Parameters.
 */
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Language
{
    public class MenuLanguageRepository
    {
        /// <summary>
        /// Built once in the constructor with recall and station already set; every method adds
        /// Router through WithRouter before calling Success or Error.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public bool IsLogin { get; set; }
        public string? StationId { get; set; }
        
        /// <summary>
        /// Method names that the constructor rejects while IsLogin is false; the list starts empty.
        /// </summary>
        public List<string> IgnoreLogin { get; set; } = new();

        public MenuLanguageRepository(RequestModel request)
        {
            // At this point IsLogin still holds false and IgnoreLogin is still empty, so with
            // these initial values no request is rejected.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A missing station becomes an empty string, so SetStation below is never handed null.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        public string GetOne(string? id)
        {
            // ToOne gives null when no row has this id, which leads to the error response.
            var response = MySqlORM.DB.Select<MenuLanguage>().Where(item => item.Id == id).ToOne();
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }
        

        /// <summary>
        /// Loads every MenuLanguage row with no filter, paging or ordering; an empty table still
        /// yields Success with an empty list.
        /// </summary>
        public string GetAll()
        {
            List<MenuLanguage> response = MySqlORM.DB.Select<MenuLanguage>().ToList();
            return ResponseBuilder.WithRouter(Router).Success(response);
        }

        public string Create()
        {
            MenuLanguage body = SerializeData.DeserializeObject<MenuLanguage>(Data);
            // InsertOrUpdate inserts when no row matches the primary key and updates otherwise, so
            // Create and UpdateOrCreate behave the same way.
            MenuLanguage response = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(body);
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }
        public string Update()
        {
            MenuLanguage body = SerializeData.DeserializeObject<MenuLanguage>(Data);
            // SetSource targets the row whose key matches the body and writes its columns; the
            // affected-row count, not the entity, is what Success returns.
            var response = MySqlORM.DB.Update<MenuLanguage>()
                .SetSource(body).ExecuteAffrows();
             
            if (response > 0)
            {
                
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            MenuLanguage body = SerializeData.DeserializeObject<MenuLanguage>(Data);
            MenuLanguage response = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(body);
            
             
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string? id)
        {
            // Zero affected rows, from an unknown or null id, gives the error response; otherwise
            // the id itself is echoed back.
            var response = MySqlORM.DB.Delete<MenuLanguage>()
                .Where(item => item.Id == id).ExecuteAffrows();
            
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }

            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

    }
}

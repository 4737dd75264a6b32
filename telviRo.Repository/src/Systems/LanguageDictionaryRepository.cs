/*
 * Exposes create, read, update and delete operations on SystemLanguageDictionaries rows through
 * the shared FreeSql instance MySqlORM.DB. The constructor captures the request body in Data and
 * prepares a ResponseBuilder. Each public method then reads or writes the database and returns a
 * string built from that builder with the current Router, carrying either the result or a fixed
 * error message. The write methods get their entity, or a list of entities, by deserializing Data
 * with SerializeData. No cache refresh is started after writes here.
 */
using System;
using telviRo.Repository.Common;
using System.Collections.Generic;
using telviRo.Common;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Common.Helper;
using telviRo.Common.DB;

namespace telviRo.Repository.Systems
{
    public class LanguageDictionaryRepository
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

        public LanguageDictionaryRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            // Body may be null, which leaves Data null for the write methods; the read methods
            // never use Data.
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
            // ToOne yields null when no row has this Id, and that becomes the 'Get Item Failed'
            // error.
            Entity.SystemLanguageDictionaries item = MySqlORM.DB.Select<Entity.SystemLanguageDictionaries>().Where(item => item.Id == id).ToOne();
            if (item != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(item);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string GetAll()
        {
            // Loads every row with no filter or paging; an empty table gives a success response
            // with an empty list.
            var items = MySqlORM.DB.Select<Entity.SystemLanguageDictionaries>().ToList();
            return ResponseBuilder.WithRouter(Router).Success(items);
        }

        public string Create()
        {
            Entity.SystemLanguageDictionaries systemLanguageDictionaries = SerializeData.DeserializeObject<Entity.SystemLanguageDictionaries>(Data);
            // InsertOrUpdate checks the entity's primary key, so posting an existing Id updates
            // that row instead of failing as a duplicate.
            var result = MySqlORM.DB.GetRepository<Entity.SystemLanguageDictionaries>().InsertOrUpdate(systemLanguageDictionaries);
            if (result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        public string Update()
        {
            Entity.SystemLanguageDictionaries systemLanguageDictionaries = SerializeData.DeserializeObject<Entity.SystemLanguageDictionaries>(Data);
            // SetSource matches the row by the entity's primary key and writes its columns;
            // ExecuteAffrows is 0 when no row has that key, which yields the error response.
            var result = MySqlORM.DB.Update<Entity.SystemLanguageDictionaries>().SetSource(systemLanguageDictionaries).ExecuteAffrows();
            if (result > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            // Data must hold a list here. Each element is saved by its own InsertOrUpdate call, so
            // if one call throws, the elements before it stay saved; an empty list returns an
            // empty success.
            List<Entity.SystemLanguageDictionaries> systemLanguageDictionaries = SerializeData.DeserializeObject<List<Entity.SystemLanguageDictionaries>>(Data);
            List<Entity.SystemLanguageDictionaries> returns = new List<Entity.SystemLanguageDictionaries>();
            foreach (var item in systemLanguageDictionaries)
            {
                var _item = MySqlORM.DB.GetRepository<Entity.SystemLanguageDictionaries>().InsertOrUpdate(item);
                returns.Add(_item);
            }
            if (returns != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(returns);
            }
            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // Deleting an Id that does not exist affects 0 rows and returns the error; on success
            // the response echoes the removed id.
            var result = MySqlORM.DB.Delete<Entity.SystemLanguageDictionaries>().Where(item => item.Id == id).ExecuteAffrows();
            if (result > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

    }
}

/*
 * Handles attribute values on their own: reading one, all, or all under an attribute, and
 * upserting, updating or deleting a single value along with its translated labels. The constructor
 * copies the request fields and prepares a ResponseBuilder that every method finishes with
 * WithRouter(Router). Writes deserialize Data straight into a MenuAttributeValues entity, save it
 * inside a transaction, then upsert each of its languages tagged with the key
 * "menu_attribute_value" so they are told apart from attribute labels in the shared MenuLanguage
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Menu
{
    public class ItemAttributeValueRepository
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

        public ItemAttributeValueRepository(RequestModel request)
        {
            // Evaluated before the request fields are copied, with IsLogin and IgnoreLogin still
            // at their initial values.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }

        /// <summary>
        /// Get Menu Item Attribute Value by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetOne(string id)
        {
            // Value labels are selected by the value key because attribute labels live in the same
            // table under the same ItemId column.
            var result = MySqlORM.DB.Select<MenuAttributeValues>()
                .IncludeMany(lng => lng.Languages, then => then.Where(k => k.Key == "menu_attribute_value"))
                .Where(item => item.Id == id)
                .ToOne();

            if(result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Get All Menu Item Attribute Value
        /// </summary>
        /// <returns></returns>
        public string GetAll()
        {
            // Returns values only, each with its labels, and no parent attributes; an empty table
            // gives Success with an empty list.
            var result = MySqlORM.DB.Select<MenuAttributeValues>()
                .IncludeMany(lng => lng.Languages, then => then.Where(k => k.Key == "menu_attribute_value"))
                .ToList();

            return ResponseBuilder.WithRouter(Router).Success(result);
        }
        

        /// <summary>
        /// Get All Menu Item Attribute Value by Id
        /// </summary>
        /// <param name="attributeId"></param>
        /// <returns></returns>
        public string GetAllById(string attributeId)
        {
            // Builds the attribute with its labels plus all values whose AttributeId matches, each
            // with its labels. If no attribute matches, MenuTypeAttribute is null while the value
            // list still comes from the AttributeId filter alone.
            var itemModel = new MenuAttributeEntityModel();
            var item = MySqlORM.DB.Select<MenuAttributes>()
                .Where(item => item.Id == attributeId)
                .IncludeMany(lng => lng.Languages, then => then.Where(k => k.Key == "menu_attribute"))
                .ToOne();
            var result = MySqlORM.DB.Select<MenuAttributeValues>()
                .Where(item => item.AttributeId == attributeId)
                .IncludeMany(lng => lng.Languages, then => then.Where(k => k.Key == "menu_attribute_value"))
                .ToList();

            itemModel.MenuTypeAttribute = item;
            itemModel.MenuAttributeValues = result;

            return ResponseBuilder.WithRouter(Router).Success(itemModel);
        }

        /// <summary>
        /// Create Menu Item Attribute Value
        /// </summary>
        /// <returns></returns>
        public string Create()
        {
            var item = SerializeData.DeserializeObject<MenuAttributeValues>(Data);
            MenuAttributeValues response = new MenuAttributeValues();
            
            MySqlORM.DB.Transaction(() =>
            {
                // InsertOrUpdate inserts when the primary key is new and updates otherwise, so
                // Create and UpdateOrCreate behave alike.
                response = MySqlORM.DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(item);

                foreach (var lang in item.Languages)
                {
                    // Labels point at the request's item.Id and are re-tagged with the value key
                    // whatever Key the request carried.
                    lang.ItemId = item.Id;
                    lang.Key = "menu_attribute_value";
                    var attLang = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                }
            });

            // response starts as a new entity and is replaced by the upsert result, so this branch
            // tests that result.
            if(response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            return ResponseBuilder.WithRouter(Router).Error("Create Failed");

        }
        
        /// <summary>
        /// Update Menu Item Attribute Value
        /// </summary>
        /// <returns></returns>
        public string Update()
        {
            int response = 0;
            var item = SerializeData.DeserializeObject<MenuAttributeValues>(Data);

            MySqlORM.DB.Transaction(() =>
            {
                // SetSource updates the row matching the entity's primary key and reports the
                // affected-row count; the labels below are upserted whatever that count is.
                response = MySqlORM.DB.Update<MenuAttributeValues>().SetSource(item).ExecuteAffrows();

                foreach (var lang in item.Languages)
                {
                    lang.ItemId = item.Id;
                    lang.Key = "menu_attribute_value";
                    var attLang = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                }
            });

            // Success carries the affected-row count rather than the entity; a count of zero
            // returns an error.
            if(response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            return ResponseBuilder.WithRouter(Router).Error("Update Failed");

        }

        /// <summary>
        /// Update or Create Menu Item Attribute Value
        /// </summary>
        /// <returns></returns>
        public string UpdateOrCreate()
        {
            MenuAttributeValues response = new MenuAttributeValues();
            var item = SerializeData.DeserializeObject<MenuAttributeValues>(Data);

            // Same steps as Create, differing only in the error text.
            MySqlORM.DB.Transaction(() =>
            {
                response = MySqlORM.DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(item);

                foreach (var lang in item.Languages)
                {
                    lang.ItemId = item.Id;
                    lang.Key = "menu_attribute_value";
                    var attLang = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                }
            });

            if(response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");

        }

        /// <summary>
        /// Remove Menu Item Attribute Value by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string Remove(string id)
        {
            int response = 0;
            MySqlORM.DB.Transaction(() =>
            {
                // Only the value row count decides the response; the value's labels are deleted in
                // the same transaction under the value key.
                response = MySqlORM.DB.Delete<MenuAttributeValues>().Where(item => item.Id == id).ExecuteAffrows();
                MySqlORM.DB.Delete<MenuLanguage>().Where(item => item.ItemId == id).Where(item => item.Key == "menu_attribute_value").ExecuteAffrows();
            });

            if(response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }
}

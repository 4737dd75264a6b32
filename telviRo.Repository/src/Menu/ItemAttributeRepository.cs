/*
 * Reads and writes menu attributes, their values, and the translated labels both keep in a shared
 * MenuLanguage table, answering every call with a string built by ResponseBuilder. The constructor
 * copies the request body and routing fields into properties. The read methods query
 * MenuAttributes through FreeSql and attach languages filtered by the key "menu_attribute" or
 * "menu_attribute_value". The write methods deserialize Data and, inside one transaction, upsert
 * the attribute, its languages, each value and each value's languages. Remove deletes the
 * attribute and then deletes its languages, values and value languages one table at a time.
 */
using FreeSql;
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
    /// <summary>
    /// One instance serves one request: Data and Router are set once in the constructor and read by
    /// every method that follows.
    /// </summary>
    public class ItemAttributeRepository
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

        public ItemAttributeRepository(RequestModel request)
        {
            // Runs before any property is copied from the request, so IsLogin and IgnoreLogin
            // still hold their initial values here; the call is rejected only when the request
            // method appears in IgnoreLogin while IsLogin is false.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // StationId falls back to an empty string so the builder below never gets null; the
            // other fields are copied as they come and may be null.
            StationId = request.StationId ?? string.Empty;

            // The builder carries the recall and station for the whole instance; each method adds
            // the router with WithRouter before producing Success or Error.
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }

        /// <summary>
        /// Get Menu Item Attribute by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetOne(string id)
        {
            // Languages are filtered by key because attribute and value labels share the ItemId
            // column; without the key, a value whose Id equals this attribute's Id would add its
            // labels here. Values are not loaded here, unlike GetAll.
            var result = MySqlORM.DB.Select<MenuAttributes>()
                .IncludeMany(lng => lng.Languages, then => then.Where(k => k.Key == "menu_attribute"))
                .Where(item => item.Id == id)
                .ToOne();

            // ToOne yields null when no row has this id, which becomes an error response instead
            // of an empty success.
            if(result != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(result);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Get All Menu Item Attribute
        /// </summary>
        /// <returns></returns>
        public string GetAll()
        {
            // Loads every attribute with its own languages and, two levels deep, each value with
            // the languages keyed for values. An empty table still returns Success with an empty
            // list.
            var result = MySqlORM.DB.Select<MenuAttributes>()
                .IncludeMany(lng => lng.Languages, then => then.Where(k => k.Key == "menu_attribute"))
                .IncludeMany(att => att.MenuAttributeValues, then => then.IncludeMany(lng => lng.Languages, then2 => then2.Where(k => k.Key == "menu_attribute_value")))
                .ToList();

            return ResponseBuilder.WithRouter(Router).Success(result);
        }

        /// <summary>
        /// Create Menu Item Attribute
        /// </summary>
        /// <returns></returns>
        public string Create()
        {
            // Data is the raw request body; the model supplies the attribute fields, its language
            // list and an optional list of values with their own languages.
            var itemModel = SerializeData.DeserializeObject<MenuTypeAttributeModel>(Data);
            MenuAttributeEntityModel response = new MenuAttributeEntityModel();
            
            // Languages is the same list object as itemModel.Languages, so the loop below edits
            // the request's own language entries in place.
            var menuAttribute = new MenuAttributes
            {
                Id = itemModel.Id,
                Name = itemModel.Name,
                TypeId = itemModel.TypeId,
                Languages = itemModel.Languages
            };

            // All upserts run in one transaction, so the attribute, its values and every language
            // row are written together; response is filled inside the closure and read after it
            // returns.
            MySqlORM.DB.Transaction(() =>
            {
                List<MenuLanguage> attLanguages = new List<MenuLanguage> { };
                // InsertOrUpdate returns the stored entity, and its Id is what the language and
                // value rows below point to.
                MenuAttributes attribute = MySqlORM.DB.GetRepository<MenuAttributes>().InsertOrUpdate(menuAttribute);
                foreach (MenuLanguage lang in menuAttribute.Languages)
                {
                    // Each label is tied to the stored attribute and tagged with the attribute
                    // key, whatever ItemId or Key the request sent; e.g. attribute "a1" with two
                    // labels yields two rows with ItemId "a1" and Key "menu_attribute".
                    lang.ItemId = attribute.Id;
                    lang.Key = "menu_attribute";
                    MenuLanguage ml = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                    attLanguages.Add(ml);
                }
                // The returned attribute gets the stored language rows so the response mirrors
                // what was written.
                attribute.Languages = attLanguages;
                
                // A missing or empty value list skips this block, leaving
                // response.MenuAttributeValues at its default; values already stored but absent
                // from the request are neither changed nor removed.
                if(itemModel?.MenuAttributeValues != null && itemModel.MenuAttributeValues.Any())
                {
                    List<MenuAttributeValues> attValues = new List<MenuAttributeValues>();
                    foreach (var attValue in itemModel.MenuAttributeValues)
                    {
                        List<MenuLanguage> attValLanguages = new List<MenuLanguage> { };
                        // Only Id, AttributeId and Name are taken from the request value, and
                        // AttributeId always comes from the stored attribute, so every value
                        // written here belongs to this attribute.
                        var attributeValue = new MenuAttributeValues 
                        { 
                            Id = attValue.Id,
                            AttributeId = attribute.Id,
                            Name = attValue.Name,
                        };
                        MenuAttributeValues attributeVal = MySqlORM.DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(attributeValue);
                        foreach (MenuLanguage lang in attValue.Languages)
                        {
                            // Value labels use the value's stored Id and the value key, keeping
                            // them apart from the attribute's labels in the same table.
                            lang.ItemId = attributeVal.Id;
                            lang.Key = "menu_attribute_value";
                            MenuLanguage ml = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                            attValLanguages.Add(ml);
                        }
                        attributeVal.Languages = attValLanguages;
                        attValues.Add(attributeVal);
                    }
                    response.MenuAttributeValues = attValues;
                }

                response.MenuTypeAttribute = attribute;
            });

            // Returns the combined entity model: the stored attribute with its languages plus,
            // when values were sent, the stored values with theirs.
            return ResponseBuilder.WithRouter(Router).Success(response);

        }
        
        /// <summary>
        /// Update Menu Item Attribute
        /// </summary>
        /// <returns></returns>
        public string Update()
        {
            // Runs the same upsert steps as Create and UpdateOrCreate, so a request whose Id is
            // not stored yet inserts a new attribute here rather than failing.
            var itemModel = SerializeData.DeserializeObject<MenuTypeAttributeModel>(Data);
            MenuAttributeEntityModel response = new MenuAttributeEntityModel();
            
            var menuAttribute = new MenuAttributes
            {
                Id = itemModel.Id,
                Name = itemModel.Name,
                TypeId = itemModel.TypeId,
                Languages = itemModel.Languages
            };

            MySqlORM.DB.Transaction(() =>
            {
                List<MenuLanguage> attLanguages = new List<MenuLanguage> { };
                MenuAttributes attribute = MySqlORM.DB.GetRepository<MenuAttributes>().InsertOrUpdate(menuAttribute);
                foreach (MenuLanguage lang in menuAttribute.Languages)
                {
                    lang.ItemId = attribute.Id;
                    lang.Key = "menu_attribute";
                    MenuLanguage ml = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                    attLanguages.Add(ml);
                }
                attribute.Languages = attLanguages;
                
                if(itemModel?.MenuAttributeValues != null && itemModel.MenuAttributeValues.Any())
                {
                    List<MenuAttributeValues> attValues = new List<MenuAttributeValues>();
                    foreach (var attValue in itemModel.MenuAttributeValues)
                    {
                        List<MenuLanguage> attValLanguages = new List<MenuLanguage> { };
                        var attributeValue = new MenuAttributeValues 
                        { 
                            Id = attValue.Id,
                            AttributeId = attribute.Id,
                            Name = attValue.Name,
                        };
                        MenuAttributeValues attributeVal = MySqlORM.DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(attributeValue);
                        foreach (MenuLanguage lang in attValue.Languages)
                        {
                            lang.ItemId = attributeVal.Id;
                            lang.Key = "menu_attribute_value";
                            MenuLanguage ml = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                            attValLanguages.Add(ml);
                        }
                        attributeVal.Languages = attValLanguages;
                        attValues.Add(attributeVal);
                    }
                    response.MenuAttributeValues = attValues;
                }

                response.MenuTypeAttribute = attribute;
            });

            return ResponseBuilder.WithRouter(Router).Success(response);

        }
        
        /// <summary>
        /// Update or Create Menu Item Attribute
        /// </summary>
        /// <returns></returns>
        public string UpdateOrCreate()
        {
            // Same body as Create and Update: the attribute, its languages, every listed value and
            // every value's languages are upserted in one transaction and returned together.
            var itemModel = SerializeData.DeserializeObject<MenuTypeAttributeModel>(Data);
            MenuAttributeEntityModel response = new MenuAttributeEntityModel();
            
            var menuAttribute = new MenuAttributes
            {
                Id = itemModel.Id,
                Name = itemModel.Name,
                TypeId = itemModel.TypeId,
                Languages = itemModel.Languages
            };

            MySqlORM.DB.Transaction(() =>
            {
                List<MenuLanguage> attLanguages = new List<MenuLanguage> { };
                MenuAttributes attribute = MySqlORM.DB.GetRepository<MenuAttributes>().InsertOrUpdate(menuAttribute);
                foreach (MenuLanguage lang in menuAttribute.Languages)
                {
                    lang.ItemId = attribute.Id;
                    lang.Key = "menu_attribute";
                    MenuLanguage ml = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                    attLanguages.Add(ml);
                }
                attribute.Languages = attLanguages;
                
                if(itemModel?.MenuAttributeValues != null && itemModel.MenuAttributeValues.Any())
                {
                    List<MenuAttributeValues> attValues = new List<MenuAttributeValues>();
                    foreach (var attValue in itemModel.MenuAttributeValues)
                    {
                        List<MenuLanguage> attValLanguages = new List<MenuLanguage> { };
                        var attributeValue = new MenuAttributeValues 
                        { 
                            Id = attValue.Id,
                            AttributeId = attribute.Id,
                            Name = attValue.Name,
                        };
                        MenuAttributeValues attributeVal = MySqlORM.DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(attributeValue);
                        foreach (MenuLanguage lang in attValue.Languages)
                        {
                            lang.ItemId = attributeVal.Id;
                            lang.Key = "menu_attribute_value";
                            MenuLanguage ml = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(lang);
                            attValLanguages.Add(ml);
                        }
                        attributeVal.Languages = attValLanguages;
                        attValues.Add(attributeVal);
                    }
                    response.MenuAttributeValues = attValues;
                }

                response.MenuTypeAttribute = attribute;
            });

            return ResponseBuilder.WithRouter(Router).Success(response);

        }

        /// <summary>
        /// Remove Menu Item Attribute by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string Remove(string id)
        {
            // Counts only the deleted attribute rows; the other deletes below do not change the
            // result.
            int response = 0;
            MySqlORM.DB.Transaction(() =>
            {
                // Deletes run in order: the attribute, its labels keyed "menu_attribute", then its
                // values and their labels.
                response = MySqlORM.DB.Delete<MenuAttributes>().Where(item => item.Id == id).ExecuteAffrows();
                MySqlORM.DB.Delete<MenuLanguage>().Where(item => item.ItemId == id).Where(item => item.Key == "menu_attribute").ExecuteAffrows();

                // Values are read before they are deleted because their Ids are needed to find
                // their labels afterwards; e.g. attribute "a1" with values "v1" and "v2" leads to
                // two label deletes, one per value.
                List<MenuAttributeValues> values = MySqlORM.DB.Select<MenuAttributeValues>().Where(t => t.AttributeId == id).ToList();
                MySqlORM.DB.Delete<MenuAttributeValues>().Where(item => item.AttributeId == id).ExecuteAffrows();
                foreach (var val in values)
                {
                    MySqlORM.DB.Delete<MenuLanguage>().Where(item => item.ItemId == val.Id).Where(item => item.Key == "menu_attribute_value").ExecuteAffrows();
                }
            });

            // Zero affected rows means no attribute had this id; the error is returned even though
            // the other deletes still ran inside the transaction.
            if(response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }

            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

        /// <summary>
        /// Get All Menu Item Attribute by Id
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public string GetAllById(string typeId)
        {
            // Despite the parameter name, typeId is matched against the attribute's Id, not its
            // TypeId.
            var itemModel = MySqlORM.DB.Select<MenuAttributes>()
                .Where(item => item.Id == typeId)
                .IncludeMany(language => language.Languages, then => then.Where(lang => lang.Key == "menu_attribute"))
                .ToOne();

            // Values are fetched in a second query by the found attribute's Id, each with its
            // value-keyed labels, and then replace the attribute's MenuAttributeValues list.
            var attValues = MySqlORM.DB.Select<MenuAttributeValues>()
                .Where(item => item.AttributeId == itemModel.Id)
                .IncludeMany(language => language.Languages, then => then.Where(lang => lang.Key == "menu_attribute_value"))
                .ToList();
            
            itemModel.MenuAttributeValues = attValues;

            return ResponseBuilder.WithRouter(Router).Success(itemModel);
        }

    }
}

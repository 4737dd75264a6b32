/*
 * Manages menu attribute types together with their attributes, attribute values and translated
 * names. Each MenuLanguage row points at its owner through ItemId plus a Key of
 * menu_attribute_type, menu_attribute or menu_attribute_value, and the reads filter on that key to
 * attach only the type's own translations. Create and UpdateOrCreate save a whole tree from one
 * JSON body inside a single transaction, Remove deletes a type with its attributes and their
 * translations in a transaction, and SortItems rewrites only sort order. As in CustomerRepository,
 * the constructor captures the request and every method returns the ResponseBuilder's string.
 */
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using telviRo.Model;
using telviRo.Repository.Common;
using FreeSql;
using telviRo.Entity;

namespace telviRo.Repository.Menu
{
    /// <summary>
    /// Built once per request; the constructor fills the properties that the methods below read.
    /// </summary>
    public class MenuAttributeTypeRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; } = default!;

        public string Data { get; set; } = default!;

        public string Key { get; set; } = default!;

        public string Token { get; set; } = default!;

        public string UserId { get; set; } = default!;

        public string Router { get; set; } = default!;

        public string Parameters { get; set; } = default!;

        public bool IsLogin { get; set; } = false;

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public string StationId { get; set; } = default!;

        public MenuAttributeTypeRepository(RequestModel request)
        {
            // Checked before the properties are assigned, so IsLogin and IgnoreLogin still hold
            // false and an empty list here.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");

            // The body is kept in string form for the methods that deserialize it.
            Data = request.Body?.ToString()!;
            Key = request.Key!;
            Token = request.Token!;
            Router = request.Router!;
            Parameters = request.Parameters!;
            UserId = request.UserId!;

            StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // IncludeMany loads the type's Languages navigation and keeps only rows keyed
            // menu_attribute_type, so attribute and value translations that share the ItemId
            // column are left out.
            var attributeTypeGet = DB
                .Select<MenuAttributeTypes>()
                .Where(item => item.Id == id)
                .IncludeMany(language => language.Languages, then => then.Where(lang => lang.Key == "menu_attribute_type"))
                .ToOne();

            if (attributeTypeGet != null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(attributeTypeGet);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Get Item Failed");
        }

        public string GetAll()
        {
            // Returns all types by ascending Sort, each with its own translations; an empty table
            // still yields Success with an empty list.
            var attributeTypeGet = DB.Select<MenuAttributeTypes>()
                .OrderBy(item => item.Sort)
                .IncludeMany(language => language.Languages, then => then.Where(lang => lang.Key == "menu_attribute_type"))
                .ToList();

            return ResponseBuilder
                .WithRouter(Router)
                .Success(attributeTypeGet);
        }

        public string Create()
        {
            // The body is a nested model: a type with languages, a MenuTypeAttributeList of
            // attributes, and under each attribute a MenuTypeAttributeValueList of values, each
            // level with its own languages.
            var itemModel = SerializeData.DeserializeObject<MenuTypeWithAttributesModel>(Data);

            // Only the type's id, name, sort and languages are copied into this response; the
            // saved attributes and values are not returned.
            var response = new MenuTypeWithAttributesModel();

            var createItem = new MenuAttributeTypes() { 
                Id = itemModel.Id,
                Name = itemModel.Name,
                Sort = itemModel.Sort,
                Languages = itemModel.Languages,
            };

            // All writes run in one transaction, so an exception at any level rolls back the type,
            // attributes, values and translations written before it.
            DB.Transaction((() =>
            {
                // Upserts by primary key and returns the stored entity, whose Id then becomes the
                // parent id of the attributes.
                var attributeType = DB.GetRepository<MenuAttributeTypes>().InsertOrUpdate(createItem);

                response.Id = attributeType.Id;
                response.Name = attributeType.Name;
                response.Sort = attributeType.Sort;
                
                if (attributeType != null)
                {
                    var languageCreate = new List<MenuLanguage>();
                    foreach(var typeLanguage in createItem.Languages)
                    {
                        // Each translation is tied to the type by ItemId and tagged with the key
                        // that GetOne and GetAll filter on; any ItemId or Key sent by the client
                        // is overwritten.
                        typeLanguage.ItemId = createItem.Id;
                        typeLanguage.Key = "menu_attribute_type";
                        var lang = DB.GetRepository<MenuLanguage>().InsertOrUpdate(typeLanguage);
                        languageCreate.Add(lang);
                    }
                    response.Languages = languageCreate;

                    var menuTypeAttributeList = new List<MenuAttributes>();
                    foreach (var typeAttributeList in itemModel.MenuTypeAttributeList)
                    {
                        // Attributes are linked to the saved type by TypeId, which is also how
                        // Remove finds them.
                        var itemList = new MenuAttributes { 
                            Id = typeAttributeList.Id,
                            TypeId = attributeType.Id,
                            Name = typeAttributeList.Name,
                        };

                        var attribute = DB.GetRepository<MenuAttributes>().InsertOrUpdate(itemList);
                        languageCreate = new List<MenuLanguage>();

                        foreach(var attributeLanguage in typeAttributeList.Languages)
                        {
                            // The attribute's translations take the saved attribute's Id and the
                            // menu_attribute key.
                            attributeLanguage.ItemId = attribute.Id;
                            attributeLanguage.Key = "menu_attribute";
                            var lang = DB.GetRepository<MenuLanguage>().InsertOrUpdate(attributeLanguage);
                            languageCreate.Add(lang);
                        }

                        attribute.Languages = languageCreate;

                        var menuTypeAttributeValueList = new List<MenuAttributeValues>();
                        foreach (var typeAttributeValueList in typeAttributeList.MenuTypeAttributeValueList)
                        {
                            // Values hang off the saved attribute through AttributeId, and their
                            // translations are keyed menu_attribute_value.
                            var valueCreate = new MenuAttributeValues
                            {
                                Id = typeAttributeValueList.Id,
                                AttributeId = attribute.Id,
                                Name = typeAttributeValueList.Name,
                            };

                            var attributeValue = DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(valueCreate);
                            languageCreate = new List<MenuLanguage>();
                            foreach (var valueLanguage in typeAttributeValueList.Languages)
                            {
                                valueLanguage.ItemId = attributeValue.Id;
                                valueLanguage.Key = "menu_attribute_value";
                                var lang = DB.GetRepository<MenuLanguage>().InsertOrUpdate(valueLanguage);
                                languageCreate.Add(lang);
                            }
                            attributeValue.Languages = languageCreate;
                        }

                        menuTypeAttributeList.Add(attribute);
                    }                  
                }
            }));

            return ResponseBuilder
                .WithRouter(Router)
                .Success(response);
        }

        public string Update()
        {
            // Unlike Create, this takes a flat MenuAttributeTypes and touches only the type row
            // and its translations; attributes and values are left as they are.
            var itemModel = SerializeData.DeserializeObject<MenuAttributeTypes>(Data);

            // Matches by primary key; this row count alone decides the result.
            var updateRows = DB.Update<MenuAttributeTypes>()
                .SetSource(itemModel)
                .ExecuteAffrows();

            // Each translation is updated by its own Id after ItemId and Key are reset to this
            // type; a language whose Id has no row is not inserted.
            foreach (var lang in itemModel.Languages)
            {
                lang.ItemId = itemModel.Id;
                lang.Key = "menu_attribute_type";

                DB.Update<MenuLanguage>()
                    .Where(m => m.Id == lang.Id)
                    .SetSource(lang)
                    .ExecuteAffrows();
            }

            if (updateRows > 0)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(updateRows);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            // Performs the same nested transactional upsert as Create; because every level uses
            // InsertOrUpdate, existing ids are updated and new ones inserted.
            var itemModel = SerializeData.DeserializeObject<MenuTypeWithAttributesModel>(Data);

            var response = new MenuTypeWithAttributesModel();

            var createItem = new MenuAttributeTypes()
            {
                Id = itemModel.Id,
                Name = itemModel.Name,
                Sort = itemModel.Sort,
                Languages = itemModel.Languages,
            };

            DB.Transaction((() =>
            {
                var attributeType = DB.GetRepository<MenuAttributeTypes>().InsertOrUpdate(createItem);

                response.Id = attributeType.Id;
                response.Name = attributeType.Name;
                response.Sort = attributeType.Sort;

                if (attributeType != null)
                {
                    var languageCreate = new List<MenuLanguage>();
                    foreach (var typeLanguage in createItem.Languages)
                    {
                        typeLanguage.ItemId = createItem.Id;
                        typeLanguage.Key = "menu_attribute_type";
                        var lang = DB.GetRepository<MenuLanguage>().InsertOrUpdate(typeLanguage);
                        languageCreate.Add(lang);
                    }
                    response.Languages = languageCreate;

                    var menuTypeAttributeList = new List<MenuAttributes>();
                    foreach (var typeAttributeList in itemModel.MenuTypeAttributeList)
                    {
                        var itemList = new MenuAttributes
                        {
                            Id = typeAttributeList.Id,
                            TypeId = attributeType.Id,
                            Name = typeAttributeList.Name,
                        };

                        var attribute = DB.GetRepository<MenuAttributes>().InsertOrUpdate(itemList);
                        languageCreate = new List<MenuLanguage>();

                        foreach (var attributeLanguage in typeAttributeList.Languages)
                        {
                            attributeLanguage.ItemId = attribute.Id;
                            attributeLanguage.Key = "menu_attribute";
                            var lang = DB.GetRepository<MenuLanguage>().InsertOrUpdate(attributeLanguage);
                            languageCreate.Add(lang);
                        }

                        attribute.Languages = languageCreate;

                        var menuTypeAttributeValueList = new List<MenuAttributeValues>();
                        foreach (var typeAttributeValueList in typeAttributeList.MenuTypeAttributeValueList)
                        {
                            var valueCreate = new MenuAttributeValues
                            {
                                Id = typeAttributeValueList.Id,
                                AttributeId = attribute.Id,
                                Name = typeAttributeValueList.Name,
                            };

                            var attributeValue = DB.GetRepository<MenuAttributeValues>().InsertOrUpdate(valueCreate);
                            languageCreate = new List<MenuLanguage>();
                            foreach (var valueLanguage in typeAttributeValueList.Languages)
                            {
                                valueLanguage.ItemId = attributeValue.Id;
                                valueLanguage.Key = "menu_attribute_value";
                                var lang = DB.GetRepository<MenuLanguage>().InsertOrUpdate(valueLanguage);
                                languageCreate.Add(lang);
                            }
                            attributeValue.Languages = languageCreate;
                        }

                        menuTypeAttributeList.Add(attribute);
                    }
                }
            }));

            return ResponseBuilder
                .WithRouter(Router)
                .Success(response);
        }

        public string Remove(string id)
        {
            // Assigned inside the transaction lambda so the count is still visible after it
            // returns.
            var removeRows = 0;
            DB.Transaction((() =>
            {
                removeRows = DB.Delete<MenuAttributeTypes>()
                    .Where(item => item.Id == id)
                    .ExecuteAffrows();

                DB.Delete<MenuLanguage>()
                    .Where(item => item.ItemId == id)
                    .Where(item => item.Key == "menu_attribute_type")
                    .ExecuteAffrows();

                // Attribute ids are read before the attributes are deleted, since their
                // translations are found through those ids afterwards.
                var itemList = DB.Select<MenuAttributes>()
                    .Where(item => item.TypeId == id)
                    .ToList();

                DB.Delete<MenuAttributes>()
                    .Where(item => item.TypeId == id)
                    .ExecuteAffrows();

                foreach (var attribute in itemList)
                {
                    // Removes each deleted attribute's translations, matched by its id and the
                    // menu_attribute key.
                    DB.Delete<MenuLanguage>()
                    .Where(item => item.Key == "menu_attribute")
                    .Where(item => item.ItemId == attribute.Id)
                    .ExecuteAffrows();
                }
            }));

            // Only deleted type rows count; an id with no type row returns Error even if dependent
            // rows were removed.
            if (removeRows > 0)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(id);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Remove Failed");
        }

        public string SortItems()
        {
            // The body is a JSON array of types, and only Id and Sort of each entry are used; for
            // example two entries with Sort 1 and 2 set just those two rows' Sort.
            var itemList = SerializeData.DeserializeObject<List<MenuAttributeTypes>>(Data);

            foreach (var item in itemList)
            {
                // Each entry is its own update, outside any transaction; ids that match no row
                // change nothing.
                DB.Update<MenuAttributeTypes>()
                    .Where(m => m.Id == item.Id)
                    .Set(m => m.Sort, item.Sort)
                    .ExecuteAffrows();
            }

            // Returns Success(true) whatever number of rows changed.
            var response = ResponseBuilder
                        .WithRouter(Router)
                        .Success(true);

            return response;
        }

    }
}

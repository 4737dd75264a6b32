/*
 * Serves get, list, create, update, bulk upsert and delete requests for language dictionary
 * template rows, and each one returns a response string from a shared response builder. The
 * constructor copies the request's fields. Create, Update and UpdateOrCreate deserialize the body
 * text stored in Data, while GetOne and Remove take the id as an argument. Each database result
 * becomes either a Success payload or a fixed Error message.
 */
#region

using System;
using System.Collections.Generic;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

#endregion

namespace telviRo.Repository.Template;

public class TemplateDictionaryRepository
{
    #region Response Builder

    private ResponseBuilder ResponseBuilder { get; set; }

    #endregion

    #region Request Data

    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }

    public string? Recall { get; set; }

    public bool IsLogin { get; set; }

    public string? StationId { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();

    #endregion

    #region Construction

    public TemplateDictionaryRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");

        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    #endregion

    #region Public

    public string GetOne(string id)
    {
        // When the lookup by id gives null, the request ends in the "Get Item Failed" error rather
        // than a success with an empty payload.
        var item = MySqlORM.DB.Select<TemplateLanguageDictionaries>().Where(item => item.Id == id).ToOne();
        if (item != null)
        {
            var router = ResponseBuilder.WithRouter(Router);
            return router.Success(item);
        }

        return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        // Loads every row with no filter or paging, and this method has no error branch.
        var list = MySqlORM.DB.Select<TemplateLanguageDictionaries>().ToList();
        return ResponseBuilder.WithRouter(Router).Success(list);
    }

    public string Create()
    {
        var item = SerializeData.DeserializeObject<TemplateLanguageDictionaries>(Data);
        // Goes through InsertOrUpdate rather than a plain insert, and the entity it returns, not
        // the deserialized request item, becomes the success payload.
        var result = MySqlORM.DB.GetRepository<TemplateLanguageDictionaries>().InsertOrUpdate(item);
        if (result != null)
        {
            var router = ResponseBuilder.WithRouter(Router);
            return router.Success(result);
        }

        return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var item = SerializeData.DeserializeObject<TemplateLanguageDictionaries>(Data);
        // Success depends on the affected-row count: 0 rows gives "Update Failed", and on success
        // the payload is the count, not the item.
        var result = MySqlORM.DB.Update<TemplateLanguageDictionaries>().SetSource(item).ExecuteAffrows();
        if (result > 0)
        {
            var router = ResponseBuilder.WithRouter(Router);
            return router.Success(result);
        }

        return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        // Each item is upserted one at a time in list order, and the returned entities are
        // collected in that same order. If deserialization gives a null list, the foreach throws
        // instead of producing an error response.
        var list = SerializeData.DeserializeObject<List<TemplateLanguageDictionaries>>(Data);
        var results = new List<TemplateLanguageDictionaries>();
        foreach (var item in list)
        {
            var result = MySqlORM.DB.GetRepository<TemplateLanguageDictionaries>().InsertOrUpdate(item);
            results.Add(result);
        }

        if (results != null)
        {
            var router = ResponseBuilder.WithRouter(Router);
            return router.Success(results);
        }

        return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        // On success the payload is the id that was passed in, not the deleted-row count. Zero
        // deleted rows gives "Remove Failed".
        var result = MySqlORM.DB.Delete<TemplateLanguageDictionaries>().Where(item => item.Id == id).ExecuteAffrows();
        if (result > 0)
        {
            var router = ResponseBuilder.WithRouter(Router);
            return router.Success(id);
        }

        return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    #endregion
}

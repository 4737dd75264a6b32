/*
 * Handles gift card records: create, read, update and delete, paged listing newest first, lookup
 * by card number, and clearing a card's balance. Clear is the only method that touches two tables.
 * With the card row locked, it zeroes the card's Credits and writes a matching
 * GiftCardTransactions entry in a single transaction. All replies are strings from
 * ResponseBuilder, tagged with the request's router.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common.Enum;

namespace telviRo.Repository.GiftCard;

public class GiftCardRepository
{
    ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    public string Parameters { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>();
    public bool IsLogin { get; set; }
    public string StationId { get; set; }

    public GiftCardRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? ""))
            throw new InvalidOperationException("Login Failed");

        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? "";
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
    }

    public string GetOne(string id)
    {
        var data = MySqlORM.DB.Select<GiftcardLists>().Where(item => item.Id == id).ToOne();
        if (data != null)
            return ResponseBuilder.WithRouter(Router).Success(data);
        return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        DynamicFilterInfo filter = null;
        var parameters = HttpUtility.ParseQueryString(Parameters ?? "");
        int page = int.TryParse(parameters.Get("page"), out var pVal) ? pVal : 0;
        int perpage = int.TryParse(parameters.Get("perpage"), out var pgVal) ? pgVal : 10;
        var filterValue = parameters.Get("filter");
        if (filterValue != null)
            filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

        var data = MySqlORM.DB.Select<GiftcardLists>();
        if (filter != null && filter.Filters.Count > 0)
            data.WhereDynamicFilter(filter);
        data.Count(out var count);
        if (page > 0 && perpage > 0)
            data.Page(page, perpage);
        // Newest cards come first because the list is ordered by CreatedAt descending; the count
        // still covers all filtered rows before paging.
        var items = data.OrderByDescending(item => item.CreatedAt).ToList();

        return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(items);
    }

    public string Create()
    {
        var data = SerializeData.DeserializeObject<GiftcardLists>(Data);
        var res = MySqlORM.DB.GetRepository<GiftcardLists>().InsertOrUpdate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var data = SerializeData.DeserializeObject<GiftcardLists>(Data);
        var res = MySqlORM.DB.Update<GiftcardLists>().SetSource(data).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var data = SerializeData.DeserializeObject<GiftcardLists>(Data);
        var res = MySqlORM.DB.GetRepository<GiftcardLists>().InsertOrUpdate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        var res = MySqlORM.DB.Delete<GiftcardLists>().Where(item => item.Id == id).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(id);
        return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    public string GetByCardNumber(string id)
    {
        // The parameter holds a card number, not the record Id.
        var data = MySqlORM.DB.Select<GiftcardLists>().Where(item => item.CardNumber == id).ToOne();
        if (data != null)
            return ResponseBuilder.WithRouter(Router).Success(data);
        return ResponseBuilder.WithRouter(Router).Error("Card Not Found");
    }

    public string Clear(string id)
    {
        GiftcardLists card = null;
        // card is set inside the transaction and read afterwards to choose the reply.
        MySqlORM.DB.Transaction(() =>
        {
            // ForUpdate locks the selected row until the transaction ends, so a concurrent clear
            // of the same card waits here instead of reading the old balance.
            card = MySqlORM.DB.Select<GiftcardLists>().ForUpdate().Where(item => item.CardNumber == id).First();
            // A missing card gives the not-found reply, while a card already at zero returns
            // success with no transaction logged.
            if (card == null || card.Credits == 0)
                return;
            MySqlORM.DB.Update<GiftcardLists>().Set(c => c.Credits == 0).Where(c => c.Id == card.Id).ExecuteAffrows();
            // The log entry is built before card.Credits is zeroed, so it records the amount
            // removed. For example, a card holding 25 produces Transaction -25 and Balance 0.
            MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(new GiftCardTransactions
            {
                Type = (sbyte)TransactionEnum.GiftCardType.Payment,
                CardId = card.Id,
                CardNumber = card.CardNumber,
                Sales = 0,
                Transaction = -card.Credits,
                Balance = 0,
                Status = (sbyte)TransactionEnum.GiftCardsLogStatus.Normal,
            });
            // Also zeroed in memory so that the returned card matches the stored row.
            card.Credits = 0;
        });
        if (card == null)
            return ResponseBuilder.WithRouter(Router).Error("Card Not Found");
        return ResponseBuilder.WithRouter(Router).Success(card);
    }

}

/*
 * Serves refund requests for orders. The constructor copies the request's body, routing and
 * session fields into properties. Each public method reads those properties and either runs
 * FreeSql queries against OrderItemRefunds and related order tables or hands the work to
 * OrderService. Every method returns the string produced by a shared ResponseBuilder, which the
 * constructor sets up once with the request's recall value and station; each method adds the
 * router. Refund and receipt operations stamp the caller's shift, user and station onto the
 * deserialized payload before passing it to the service.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using System.Linq;

using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Common.Helper;
using telviRo.Repository.Services;
using telviRo.Repository.Common;

namespace telviRo.Repository.Orders
{
    public class OrderRefundRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body as a string: an order id for GetOne, JSON for the create, update,
        /// refund and print methods.
        /// </summary>
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public string? Recall { get; set; }
        public string? StationId { get; set; }
        public string? ShiftId { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        /// <summary>
        /// Callback that RefundItems hands to OrderService as its SendWSMessage, so the service can
        /// push messages through the caller's socket.
        /// </summary>
        public SendMSG SendSocketMSG { get; set; }

        public OrderRefundRepository(RequestModel request)
        {
            if (IsLogin is not true)
                if (IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");

            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId;
            ShiftId = request.ShiftId;

            ResponseBuilder = new ResponseBuilder();
            // A null recall becomes an empty string, so the builder always receives a value.
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        public string GetOne()
        {
            // Data holds the order id here rather than JSON.
            var id = this.Data;
            // Only orders whose payment status is Completed are found, so unpaid or other-status
            // orders fall through to the "Get Order Failed" error.
            var order = MySqlORM.DB.Select<OrderLists>()
            .Where(o => o.PaymentStatus == PaymentStatus.Completed)
            .Where(o => o.Id == id)
            .IncludeMany(o => o.Items)
            .ToOne();
            if (order is not null)
            {
                var orderService = new OrderService();
                // OrderService turns the loaded entity into the response shape whose Order
                // property carries Items and RefundSummary.
                var order1 = orderService.GetOne(order);

                //refunded
                List<OrderItemRefundSummary>? dataRefunded = MySqlORM.DB.Select<OrderItemRefundSummary>().Where(o => o.OrderId == order.Id)
                .Include(o => o.Operator)
                .IncludeMany(o => o.RefundItems)
                .ToList();
                order1.Order.RefundSummary = dataRefunded;

                if (order1.Order.Items is not null)
                {
                    foreach (var item in order1.Order.Items)
                    {
                        // Each item's refunded and exchanged quantities are summed from the refund
                        // and exchange tables, matched on both item id and order id. For example,
                        // two refund rows of 1 and 2 for the same item give RefundedQuantity 3.
                        item.RefundedQuantity = (int)MySqlORM.DB.Select<OrderItemRefunds>().Where(o => o.RefId == item.Id).Where(o => o.OrderId == order.Id).Sum(i => i.Quantity);
                        item.ExchangedQuantity = (int)MySqlORM.DB.Select<OrderExchangeItems>().Where(o => o.ExchangeItemId == item.Id).Where(o => o.RefOrderId == order.Id).Sum(i => i.Quantity);
                    }
                }

                //refunded
                order1.Order.RefundSummary = dataRefunded;

                if (order1.Order.Items is not null)
                {
                    foreach (var item in order1.Order.Items)
                    {
                        item.RefundedQuantity = (int)MySqlORM.DB.Select<OrderItemRefunds>().Where(o => o.RefId == item.Id).Where(o => o.OrderId == order.Id).Sum(i => i.Quantity);
                        item.ExchangedQuantity = (int)MySqlORM.DB.Select<OrderExchangeItems>().Where(o => o.ExchangeItemId == item.Id).Where(o => o.RefOrderId == order.Id).Sum(i => i.Quantity);
                    }
                }

                return this.ResponseBuilder.WithRouter(this.Router).Success(order1);
            }
            else
                return this.ResponseBuilder.WithRouter(this.Router).Error("Get Order Failed");
        }

        public string GetAll()
        {
            DynamicFilterInfo? dynamicFilter = null;
            // Parameters is a URL query string such as "page=2&perpage=10&filter={...}", where
            // filter is a JSON DynamicFilterInfo.
            NameValueCollection query = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);

            // A missing or non-numeric page gives 0, which later skips paging so all matching rows
            // are returned. Perpage defaults to 10.
            int offset = int.TryParse(query.Get("page"), out int pageNumber) ? pageNumber : 0;
            int limit = int.TryParse(query.Get("perpage"), out int perPage) ? perPage : 10;
            var filter = query.Get("filter");
            if (filter is not null) dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var selectBase = MySqlORM.DB.Select<OrderItemRefunds>();

            // A filter that deserializes with no conditions is ignored rather than applied.
            if (dynamicFilter is not null && dynamicFilter.Filters.Count > 0)
            {
                selectBase.WhereDynamicFilter(dynamicFilter);
            }

            // The total is counted before paging, so it reflects every filtered row and not just
            // the current page.
            selectBase.Count(out var count);

            // FreeSql's Page takes a page number and a page size. For "page=2&perpage=10" it skips
            // 10 rows and returns rows 11 to 20.
            if (offset > 0 && limit > 0) selectBase.Page(offset, limit);

            selectBase.OrderByDescending(c => c.Id);
            var data = selectBase.ToList();

            return this.ResponseBuilder.WithRouter(this.Router).WithTotal(count).Success(data);
        }

        public string Create()
        {
            var data = SerializeData.DeserializeObject<OrderItemRefunds>(this.Data);

            // InsertOrUpdate inserts or updates depending on whether the entity's key already
            // exists. UpdateOrCreate below runs this same call with a different error text.
            var result = MySqlORM.DB.GetRepository<OrderItemRefunds>().InsertOrUpdate(data);

            if (result is not null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(result);
            }
            else
                return this.ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
        }

        public string Update()
        {
            var data = SerializeData.DeserializeObject<OrderItemRefunds>(this.Data);

            // SetSource updates the row matched by the deserialized entity's primary key. Zero
            // affected rows, such as for an unknown id, is reported as failure.
            var result = MySqlORM.DB.Update<OrderItemRefunds>().SetSource(data).ExecuteAffrows();

            if (result > 0)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(result);
            }
            else
                return this.ResponseBuilder.WithRouter(this.Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            var data = SerializeData.DeserializeObject<OrderItemRefunds>(this.Data);

            var result = MySqlORM.DB.GetRepository<OrderItemRefunds>().InsertOrUpdate(data);

            if (result is not null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(result);
            }
            else
                return this.ResponseBuilder.WithRouter(this.Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // On success the deleted id is echoed back rather than the row count.
            var result = MySqlORM.DB.Delete<OrderItemRefunds>().Where(item => item.Id == id).ExecuteAffrows();
            if (result > 0)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(id);
            }
            else
                return this.ResponseBuilder.WithRouter(this.Router).Error("Remove Failed");
        }

        public string RefundItems()
        {
            try
            {
                var data = SerializeData.DeserializeObject<RefundItemModel>(this.Data);
                // The payload's shift, operator and station come from the session fields,
                // overriding whatever the body supplied.
                data.ShiftId = ShiftId;
                data.OperatorId = UserId;
                data.StationId = StationId;

                var orderService = new OrderService();
                orderService.SendWSMessage = SendSocketMSG;

                var result = orderService.RefundItems(data);
                // The service signals success with Code 0. Any other code is passed to the
                // response together with the service's message.
                if (result.Code == 0)
                {
                    return ResponseBuilder.WithRouter(Router).Success(result);
                }
                return ResponseBuilder.WithRouter(Router).WithCode(result.Code).Error(result.Message);
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Router).Error(ex.Message);
            }
        }

        public string Print()
        {
            var data = SerializeData.DeserializeObject<RefundItemModel>(this.Data);
            data.ShiftId = ShiftId;
            data.OperatorId = UserId;
            data.StationId = StationId;

            var orderService = new OrderService();
            // Print builds the same stamped payload as RefundItems but asks only for a receipt. A
            // null result is treated as failure.
            var result = orderService.RefundItemReceipt(data);

            if (result is not null)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(result);
            }
            else
                return this.ResponseBuilder.WithRouter(this.Router).Error("Print Failed");
        }

        public delegate long SendMSG(string buffer);

    }
}

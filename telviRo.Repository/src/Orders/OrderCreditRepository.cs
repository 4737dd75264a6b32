  /*
   * Serves the order-credit endpoints of a point-of-sale backend. Each public method reads the
   * request fields copied in by the constructor, works against MySQL through the shared FreeSql
   * instance, and returns a JSON string built by one ResponseBuilder tagged with the request's
   * router. The simple methods read, page, save or delete OrderCredits rows. Pay takes an order
   * cached in Redis and works out CDP and SDP surcharges from cached parameters. In one database
   * transaction it then saves the order, runs the payment, issues an order credit or loyalty
   * credits when exchange items are present, and stores items, stock and lotteries, before
   * recalculating totals, printing and re-caching. Void reverses a payment through the same
   * transaction service, recomputes totals from the remaining completed payments and returns
   * stock.
   */
  using SnowflakeID;
  using System;
  using System.Collections.Generic;
  using telviRo.Common.DB;
  using telviRo.Common.Helper;
  using telviRo.Model;
  using telviRo.Entity;
  using Newtonsoft.Json;
  using FreeSql;
  using FreeSql.Internal.Model;
  using telviRo.ShareData;
  using System.Linq;
  using System.Web;
  using telviRo.Repository.Common;
  using System.Threading.Tasks;
  using telviRo.Repository.Services;
  using telviRo.Repository.GlobalCache;
  using System.IO;
  namespace telviRo.Repository.Orders
  {
      /// <summary>
      /// 订单支付信用卡仓储
      /// </summary>
      public class OrderCreditRepository
      {
          #region 请求参数
          /// <summary>
          /// Created once per instance in the constructor with the request's recall value and
          /// station; every method returns through it after setting the router.
          /// </summary>
          private ResponseBuilder ResponseBuilder { get; set; }
          /// <summary>
          /// Raw request body as text; Create, Update, UpdateOrCreate, Print, Pay and Void each
          /// deserialize it into their own model type.
          /// </summary>
          public string Data { get; set; }
          public string Key { get; set; }
          public string Token { get; set; }
          /// <summary>
          /// Recorded as the operator on payments, credits, lotteries and voids, replacing any
          /// operator sent in the body.
          /// </summary>
          public string UserId { get; set; }
          /// <summary>
          /// Shift recorded on the saved order, exchange items, lotteries and transactions.
          /// </summary>
          public string ShiftId { get; set; }
          public string Router { get; set; }
          /// <summary>
          /// Query string that GetAll parses for page, perpage and filter.
          /// </summary>
          public string Parameters { get; set; }
          public string Recall { get; set; }
          /// <summary>
          /// Never null after construction: a missing station becomes an empty string before it
          /// reaches the response builder and the printer services.
          /// </summary>
          public string StationId { get; set; }
          public bool IsLogin { get; set; }
          #endregion  

          /// <summary>
          /// 忽略登陆的方法
          /// </summary>
          public List<string> IgnoreLogin { get; set; } = new List<string>();
          /// <summary>
          /// 订单付款服务层
          /// </summary>
          protected TransactionService orderPayService { get; set; }
          /// <summary>
          /// Copies the request into the properties before any method runs, so every method works
          /// from this one snapshot of body, ids and routing values.
          /// </summary>
          public OrderCreditRepository(RequestModel request)
          {
              //判断是否验证
              if (this.IsLogin == false && IgnoreLogin.Contains(request.Method ?? string.Empty))
                  throw new InvalidOperationException("Login Failed");
              //解析参数
              this.Data = request.Body?.ToString();
              this.Key = request.Key;
              this.Token = request.Token;
              this.Router = request.Router;
              this.Parameters = request.Parameters;
              this.UserId = request.UserId;
              this.ShiftId = request.ShiftId;
              //站点
              this.StationId = request.StationId ?? string.Empty;
              // Created without a transaction and used for its helpers: adjust-fee calculation and
              // order-status checks in Pay and Void.
              orderPayService = new TransactionService();
              this.ResponseBuilder = new ResponseBuilder();
              // Recall and station are fixed once here; each method adds only the router when it
              // builds its response.
              ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
          }
  
          /// <summary>
          /// 获取项目
          /// </summary>
          /// <param name="id"></param>
          /// <returns></returns>
          public string GetOne(string id)
          {
              // Loads the credit with its Operator navigation filled in; a missing id gives an
              // error response instead of a null payload.
              var item = MySqlORM.DB.Select<OrderCredits>().Include(u => u.Operator).Where(item => item.Id == id).ToOne();
              if (item != null) return ResponseBuilder.WithRouter(this.Router).Success(item);
              else return ResponseBuilder.WithRouter(this.Router).Error("Get Item Failed", null);
          }
  
          public string GetDetail(string id)
          {
              // Looks up by the barcode GUID rather than the key, and leaves out credits with
              // status 1 or -1, so only credits in other states can be read back by barcode.
              var order = MySqlORM.DB.Select<OrderCredits>().Where(item => item.GUID == id).Where(item => item.Status != 1).Where(item => item.Status != -1).ToOne();
              // When nothing matches, an empty model is still returned as a success, so callers
              // must check Id to tell a miss from a hit.
              OrderCreditsResponseModel item = new OrderCreditsResponseModel();
              if (order != null)
              {
                  item.Id = order.Id;
                  item.GUID = order.GUID;
                  // The response exposes the remaining Balance under the name Credit, not the
                  // amount the credit was first issued for.
                  item.Credit = order.Balance;
              }
  
              return ResponseBuilder.WithRouter(this.Router).Success(item);
          }
          /// <summary>
          /// 获取所有项目
          /// </summary>
          /// <returns></returns>
          public string GetAll()
          {
              //解析参数
              DynamicFilterInfo dynfilter = null;
              // Missing or unparsable values fall back to page 0 and perpage 10; page 0 turns
              // paging off, so a request without page returns every matching row.
              var queryString = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
              var page = int.TryParse(queryString.Get("page"), out int p) ? p : 0;
              var perpage = int.TryParse(queryString.Get("perpage"), out int pp) ? pp : 10;
              var filter = queryString.Get("filter");
              // filter holds JSON for FreeSql's DynamicFilterInfo; invalid JSON throws here rather
              // than becoming an error response.
              if (filter != null) dynfilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
              //查询数据
              var items = MySqlORM.DB.Select<OrderCredits>().Include(c => c.Operator);
              //处理筛选器
              if (dynfilter != null && dynfilter.Filters.Count > 0)
              {
                  // The filter is applied to the same select object, so the count and the list
                  // below both see it.
                  items.WhereDynamicFilter(dynfilter);
              }
              //分页
              items.Count(out long total);
              // Counting before Page keeps total as the full filtered count; for example, 35
              // matches with page 2 and perpage 10 give total 35 and the 11th to 20th rows by
              // descending Id.
              if (page > 0 && perpage > 0) items.Page(page, perpage);
              //获取数据
              items.OrderByDescending(c => c.Id);
              var list = items.ToList();
              //返回数据
              return this.ResponseBuilder.WithRouter(Router).WithTotal(total).Success(list);
          }
  
          /// <summary>
          /// 创建
          /// </summary>
          /// <returns></returns>
          public string Create()
          {
              //反序列化
              var item = SerializeData.DeserializeObject<OrderCredits>(this.Data);
              //保存数据
              var result = MySqlORM.DB.GetRepository<OrderCredits>().InsertOrUpdate(item);
              //返回数据
              if (result != null)
              {
                  // InsertOrUpdate inserts when the primary key is new and updates the row
                  // otherwise, so Create and UpdateOrCreate behave the same and both return the
                  // saved entity.
                  return ResponseBuilder.WithRouter(Router).Success(result);
              }
              else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
          }
  
          /// <summary>
          /// 修改
          /// </summary>
          /// <returns></returns>
          public string Update()
          {
              //反序列化
              var item = SerializeData.DeserializeObject<OrderCredits>(this.Data);
              //保存数据
              var result = MySqlORM.DB.Update<OrderCredits>().SetSource(item).ExecuteAffrows();
              //返回数据
              if (result > 0)
              {
                  // SetSource updates the row matching the body's primary key; zero affected rows,
                  // for example an unknown id, gives Update Failed, and success carries the row
                  // count rather than the entity.
                  return ResponseBuilder.WithRouter(Router).Success(result);
              }
              else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
          }
  
          /// <summary>
          /// 新增或修改
          /// </summary>
          /// <returns></returns>
          public string UpdateOrCreate()
          {
              //反序列化
              var item = SerializeData.DeserializeObject<OrderCredits>(this.Data);
              //保存数据
              var result = MySqlORM.DB.GetRepository<OrderCredits>().InsertOrUpdate(item);
              //返回数据
              if (result != null)
              {
                  return ResponseBuilder.WithRouter(Router).Success(result);
              }
              else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
          }
          /// <summary>
          /// 删除
          /// </summary>
          /// <returns></returns>
          public string Remove(string id)
          {
              //保存数据
              var result = MySqlORM.DB.Delete<OrderCredits>().Where(item => item.Id == id).ExecuteAffrows();
              //返回数据
              if (result > 0)
              {
                  // Deletion is by Id only; success echoes the id, and an id that matches no row
                  // gives Remove Failed.
                  return ResponseBuilder.WithRouter(Router).Success(id);
              }
              else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
          }
  
          /// <summary>
          /// Reprints a credit-payment receipt from an order model in the body, with store details
          /// taken from the cache, and returns the model without saving anything.
          /// </summary>
          public string Print()
          {
              var OrderModel = SerializeData.DeserializeObject<OrderModel>(this.Data);
              OrderModel.StoreInformation = StoreCache.StoreInformation;
              var PrintService = new PrinterService(StationId);
              PrintService.PrintCreditPayReceipt(OrderModel);
              if (OrderModel != null)
              {
                  return ResponseBuilder.WithRouter(Router).Success(OrderModel);
              }
              else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
          }
          /// <summary>
          /// Returns early with an error when the station or the Redis order is missing; after
          /// that, any exception in the saving block becomes an error response with code 402 and
          /// the cached order model as data. creditBalance is set in the exchange section and read
          /// again by the print task, and totalTax adds item taxes and subtracts exchange taxes.
          /// </summary>
          public string Pay()
          {
              string result = string.Empty;
              decimal creditBalance = 0;
              decimal totalTax = 0;
              //解析参数
              var orderTransaction = SerializeData.DeserializeObject<TransactionModel>(this.Data);
              // The operator and shift of the logged-in request override whatever the body
              // carried.
              orderTransaction.OperatorId = UserId;
              orderTransaction.ShiftId = ShiftId;
              //站点信息
              var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == orderTransaction.StationId).ToOne();
              // The station checked here comes from the transaction body, not from the request's
              // StationId.
              if (station == null)
              {
                  return this.ResponseBuilder.WithRouter(Router).Error("Station Not Found");
              }
              else if (!CSRedisORM.DB.Exists(orderTransaction.RedisId))
              {
                  return this.ResponseBuilder.WithRouter(Router).Error("No Order Found");
              }
              else
              {
                  // RedisId is both the cache key of the order and the RedisKey stored on the
                  // OrderLists row, which ties repeated payments on one cached order to one
                  // database order.
                  var key = orderTransaction.RedisId;
                  //获取订单
                  var redisOrder = CSRedisORM.DB.Get(key);
                  var orderModel = SerializeData.DeserializeObject<OrderModel>(redisOrder);
                  //保存数据
                  try
                  {
                      #region 保存订单（如果已经结算则不保存）
                      // A missing order or status -1 stops the payment with No Order Found before
                      // anything is written.
                      if (orderModel.Order == null || orderModel.Order.Status == -1)
                      {
                          return this.ResponseBuilder.WithRouter(Router).Error("No Order Found");
                      }
                      var orderUuid = MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne();
                      // An order already saved under this cache key keeps its database id;
                      // otherwise the OrderId sent with the transaction is used.
                      string orderId = orderUuid == null ? orderTransaction.OrderId : orderUuid.Id;
                      uint ticketNum = orderModel.Order.TicketNum;
                      // A new ticket number is drawn only when the cached order has no Id yet;
                      // later payments on the same cached order reuse its ticket number.
                      if (string.IsNullOrEmpty(orderModel.Order.Id))
                      {
                          //开启新单据
                          ticketNum = TicketNumberGenerator.GetNext();
                      }
                      var orderLists = new OrderLists();
                      orderLists.Id = orderId;
                      orderLists.TicketNum = ticketNum;
                      orderLists.OrderType = orderModel.Order.OrderType;
                      orderLists.OperatorId = orderModel.Order.OperatorId;
                      orderLists.CustomerId = orderModel.Order.CustomerId;
                      orderLists.Subtotal = orderModel.Order.Subtotal;
                      orderLists.Tax = orderModel.Order.Tax;
                      orderLists.AdjustFee = orderModel.Order.AdjustFee;
                      orderLists.Total = orderModel.Order.Total;
                      orderLists.OrderDiscount = orderModel.Order.OrderDiscount;
                      orderLists.ItemDiscount = orderModel.Order.ItemDiscount;
                      orderLists.StationId = orderModel.Order.StationId;
                      orderLists.Notes = orderModel.Order.Notes;
                      //状态
                      orderLists.StationId = orderModel.Order.StationId;
                      // A null status on the cached order is saved as 1.
                      orderLists.Status = orderModel.Order.Status == null ? (sbyte)1 : orderModel.Order.Status;
                      orderLists.PaymentStatus = orderModel.Order.PaymentStatus;
                      orderLists.IsHoldPayment = orderModel.Order.IsHoldPayment;
                      orderLists.PaymentStatus = (sbyte)OrderPayMentStatus.PaymentUnpaid;//未支付
                      //缓存键值
                      orderLists.RedisKey = key;
                      //班次信息
                      orderLists.ShiftId = ShiftId;
                      // This value is the one stored, since it replaces both PaymentStatus
                      // assignments above.
                      orderLists.PaymentStatus = (sbyte)OrderPayMentStatus.PaymentCashPaid;//已支付
                      var payResponseModel = new OrderPayResponseModel();
                      payResponseModel.SelectedKey = orderModel.SelectedKey;
                      //根据是否有CDP信息，判断是否添加CDP
                      if(ParameterCache.IsCdpAccount == (int)BoolEnum.Yes &&
                      ParameterCache.CdpRate > decimal.Zero &&
                      orderTransaction.IsNotRefreshCDP == false)
                      {
                          //获取调整费
                          var transModelist = new List<TransactionModel>();
                          // Reached only when the CDP account flag is on, the rate is positive and
                          // the transaction does not ask to skip the refresh; otherwise the CDP
                          // and SDP sent by the client stay as they are. Only the current
                          // transaction is passed, so the adjust fee reflects this payment alone.
                          transModelist.Add(orderTransaction);
                          decimal ELItemTotal = 0;
                          if (orderModel.Order.Lotteries != null)                            
                              ELItemTotal = orderModel.Order.Lotteries.Sum(l => l.Total);
                          decimal adjustFee = orderPayService.GetAdjustFees(orderModel, transModelist, orderModel.Order);
                          decimal tendered = orderTransaction.Amount + adjustFee - ELItemTotal;
                          // The base is made non-negative, so a negative amount gets the same
                          // surcharge size as its positive counterpart; for example, Amount 50,
                          // adjust fee 2 and lottery 10 give 42.
                          tendered = Math.Abs(tendered);
                          //计算CDP = -Tendered / (1 - CDP rate) - Tendered;
                         //策略0交易时对金额剔除现金折扣并反算
                         //如：客户的原始订单金额
                          //为110元（其中有10元为固有现金折扣，只能用现金支付，不产生现金折扣）
                          //计算后的订单金额应该为110/0.97=113.4
                          if (ParameterCache.IsItemPriceWithCdp == (int)BoolEnum.No)
                          {
                              // Strategy 0 grosses up the cash discount: at rate 0.03 and tendered
                              // 100, CDP = 100 / 0.97 − 100 ≈ 3.09.
                              orderTransaction.CDP = tendered / (1 - ParameterCache.CdpRate) - tendered;
                              if(orderTransaction.TenderType == (int)TendeyType.Elect &&
                                  orderTransaction.TerminalTenderType == (int)TerminalCardType.Visa)
                              {
                                //计算SDP = -Tendered *（1 - CDP rate） - Tendered;
                                orderTransaction.CDP = tendered * (1 - ParameterCache.CdpRate) - tendered;
                                // For Visa on electronic tender, CDP becomes negative, 100 × 0.97
                                // − 100 = −3, and is clamped to 0 further down, while SDP takes
                                // the absolute value, 3.
                                orderTransaction.SDP = tendered * (1 - ParameterCache.CdpRate) - tendered;
                                orderTransaction.SDP = Math.Abs(orderTransaction.SDP);
                              }

                              // Debit cards get the Visa treatment only when IsCdpForDebit is on;
                              // otherwise they keep the grossed-up CDP from above.
                              if (orderTransaction.TenderType == (int)TendeyType.Elect &&
                                  orderTransaction.TerminalTenderType == (int)CardType.Debit && ParameterCache.IsCdpForDebit == (int)BoolEnum.Yes)
                              {
                                  //计算CDP = -Tendered *（1 - CDP rate） - Tendered;
                                  orderTransaction.CDP = tendered * (1 - ParameterCache.CdpRate) - tendered;                                
                             
                                  //计算SDP = -Tendered *（1 - CDP rate） - Tendered, don't care totalCDP
                                  orderTransaction.SDP = tendered* (1 - ParameterCache.CdpRate) - tendered;
                                  orderTransaction.SDP = Math.Abs(orderTransaction.SDP);
                              }
                          }




                          //传统方式售价含CDP，策略1
                          //客户的订单金额为100元，所有渠道均含3%标准现金折扣（无固有现金折扣）
                          //根据交易的策略不同向客户提供的折扣次数受到影响。
                          //如：需向客户折扣2次，则折扣后的订单金额应该为100/0.97/0.97=106.26
                          if (ParameterCache.IsItemPriceWithCdp == (int)BoolEnum.Yes)
                          {
                              // Strategy 1 treats prices as already including the discount, so CDP
                              // is a plain percentage, for example 100 × 0.03 = 3.
                              orderTransaction.CDP = tendered * ParameterCache.CdpRate;
                              if (orderTransaction.TenderType == (int)TendeyType.Elect &&
                                  orderTransaction.TerminalTenderType == (int)TerminalCardType.Visa)
                              {
                                  orderTransaction.CDP = 0;
                                  // Visa moves the whole amount to SDP by backing the rate out of
                                  // the price, 100 − 100 / 1.03 ≈ 2.91, and sets CDP to 0.
                                  orderTransaction.SDP = tendered - tendered / (1 + ParameterCache.CdpRate);
                              }

                              if (orderTransaction.TenderType == (int)TendeyType.Elect &&
                                  orderTransaction.TerminalTenderType == (int)CardType.Debit && ParameterCache.IsCdpForDebit == (int)BoolEnum.Yes)
                              {
                                  orderTransaction.CDP = 0;
                                  // Debit follows the Visa rule only when IsCdpForDebit is on.
                                  orderTransaction.SDP = tendered - tendered / (1 + ParameterCache.CdpRate);
                              }
                          }

                          //3需向客户在订单总金额中扣除标准现金折扣2次，策略2公式则变成X（1-3%)（1-3%）=100，需向客户额外收取的现金折扣SDP
                          //折扣后的订单金额不变仍为100，且对EBT的产品超过折扣日展示真实的标价，需日后按照真实标价结算，差价用现金支付。
                          //如：客户的原始订单金额为100元，所有渠道均含3%标准现金折扣（无固有现金折扣）
                          //根据交易的策略不同向客户提供的折扣次数受到影响。
                          //如：需向客户折扣2次，则折扣后的订单金额应该为93.18，且对EBT的产品超过折扣日展示真实的标价，需日后按照真实标价结算，差价用现金支付。
                          //需向客户额外收取的现金折扣为6.82元
                          if(ParameterCache.IsItemPriceWithCdp == (int)BoolEnum.AlteVia)
                          {
                                  // Strategy AlteVia sets CDP only for non-electronic tenders;
                                  // electronic tenders keep the CDP and SDP already on the
                                  // transaction.
                                  if (orderTransaction.TenderType != (int)TendeyType.Elect)
                                      orderTransaction.CDP = tendered * ParameterCache.CdpRate;
                          }

                          //3需向客户在订单总金额中扣除标准现金折扣2次，策略3公式则变成X（1-3%)（1-3.6%）=100，需向客户额外收取的现金折扣SDP
                          //折扣后的订单金额不变仍为100
                          //如：客户的原始订单金额为100元，所有渠道均含3%或3.6%标准现金折扣（无固有现金折扣）
                          //根据交易的策略不同向客户提供的折扣次数受到影响。
                          //如：需向客户折扣2次，则折扣后的订单金额应该为93.68，需向客户额外收取的现金折扣为6.32（借记卡折扣除外）。如：需向客户折扣1次，则折扣后的订单金额应该为96.88，需向客户额外收取的现金折扣为3.12。
                        if (ParameterCache.IsItemPriceWithCdp == (int)BoolEnum.AddEbtCdpWithAddCdp)
                          {
                                  // Strategy AddEbtCdpWithAddCdp takes CDP as the plain
                                  // percentage, for example 3 on 100 at 0.03; Visa, and debit when
                                  // enabled, move that same 3 to SDP instead.
                                  orderTransaction.CDP = tendered * ParameterCache.CdpRate;

                                  if (orderTransaction.TenderType == (int)TendeyType.Elect &&
                                 orderTransaction.TerminalTenderType == (int)TerminalCardType.Visa)
                                  {
                                      orderTransaction.CDP = 0;
                                      orderTransaction.SDP = tendered * ParameterCache.CdpRate;
                                  }

                                  if (orderTransaction.TenderType == (int)TendeyType.Elect &&
                                 orderTransaction.TerminalTenderType == (int)CardType.Debit && ParameterCache.IsCdpForDebit == (int)BoolEnum.Yes)
                                  {
                                      orderTransaction.CDP = 0;
                                      orderTransaction.SDP = tendered * ParameterCache.CdpRate;
                                  }

                                  // For a locked transaction the surcharge is added to the charged
                                  // amount before the payment runs, so 100 becomes 103.
                                  if (orderTransaction.IsLocked == 1)
                                  {
                                      orderTransaction.Amount += orderTransaction.SDP;
                                  }
                          }

                            // Negative results from any strategy are clamped to zero, then CDP is
                            // stored negated as a deduction, so a 3.09 discount is saved as −3.09;
                            // SDP stays positive.
                            if (orderTransaction.CDP < 0) orderTransaction.CDP = 0;
                            if (orderTransaction.SDP < 0) orderTransaction.SDP = 0;
                            orderTransaction.CDP = -orderTransaction.CDP;
                      }
                      //支付服务
                      var paymentService = new TransactionService(orderTransaction);
                      //保存主订单
                      OrderLists order = new OrderLists();
                      // Everything inside this callback runs in one FreeSql transaction; any
                      // exception thrown here, including the explicit checks, rolls back the
                      // writes and reaches the outer catch.
                      MySqlORM.DB.Transaction(() =>
                      {                      
                          // The order is read back after saving so that values filled by the
                          // database, such as CreatedAt and UpdatedAt, can be copied to the cached
                          // model.
                          order = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(orderLists);
                          //重新获取
                          order = MySqlORM.DB.Select<OrderLists>(order.Id).ToOne();
                          // A failed read-back, or an order with neither items nor lotteries,
                          // aborts the whole transaction even though the header row was already
                          // written.
                          if (order == null) throw new InvalidOperationException("Order Create Failed");
                          //判断不能为空且不能都为空
                          if (orderModel.Order.Items == null && orderModel.Order.Lotteries == null)
                              throw new InvalidOperationException("Order Create Failed");

                          //设置明细ID
                          orderModel.Order.Id = order.Id;
                          // The cached model takes the saved id, customer and timestamps so the
                          // copy written back to Redis matches the database row.
                          orderModel.Order.CustomerId = order.CustomerId;
                          orderModel.Order.CreatedAt = order.CreatedAt;
                          orderModel.Order.UpdatedAt = order.UpdatedAt;
                          #region 支付信息
                          // The payment runs only after the order exists, so it can be linked by
                          // OrderId; a result without an Id counts as failure and its Notes become
                          // the error message.
                          paymentService.OrderId = order.Id;
                          var payTransaction = paymentService.Execute();
                          if (payTransaction == null || payTransaction.Id == null || string.IsNullOrEmpty(payTransaction.Id))
                          {
                              //返回数据
                              throw new InvalidOperationException(payTransaction == null ? "Transaction Not Found" : payTransaction.Notes);
                          }
                          //返回支付结果
                          orderModel.OrderTransaction = payTransaction;
                          #endregion
                          #region 交换
                          //保存交换商品
                          if (orderModel.Order.ExchangeItems != null)
                          {
                              // refOrderId is the OrderId of the first exchange item that has one,
                              // and every later item is linked to that same original order.
                              var refOrderId = string.Empty;
                              var exchangeItems = new List<OrderExchangeItems>();
                              foreach (var item in orderModel.Order.ExchangeItems)
                              {
                                  if (string.IsNullOrEmpty(refOrderId)) refOrderId = item.OrderId;
                                  var exchangeItem = new OrderExchangeItems();
                                  exchangeItem.Id = item.Id;
                                  exchangeItem.ExchangeItemId = item.ExchangeItemId;
                                  exchangeItem.DepartmentId = item.DepartmentId;
                                  exchangeItem.OrderId = order.Id;
                                  exchangeItem.RefOrderId = refOrderId;
                                  exchangeItem.CategoryId = item.CategoryId;
                                  exchangeItem.StationId = this.StationId;
                                  exchangeItem.ShiftId = this.ShiftId;
                                  exchangeItem.Name = item.Name;
                                  exchangeItem.ItemType = (int)item.ItemType;
                                  exchangeItem.ItemId = item.ItemId;
                                  exchangeItem.SkuCode = item.SkuCode;
                                  exchangeItem.BottleDeposit = item.BottleDeposit;
                                  exchangeItem.IsDiscountable = item.IsDiscountable;
                                  exchangeItem.Discountvalue = item.DiscountValue;
                                  exchangeItem.IsEbt = item.IsEbt;
                                  exchangeItem.IsTaxFree = item.IsTaxFree;
                                  exchangeItem.Sort = item.Sort;
                                  exchangeItem.Price = item.Price;
                                  // A missing SKU cost is saved as 0.
                                  exchangeItem.Cost = !item.SkuCost.HasValue ? 0 : item.SkuCost.Value;
                                  exchangeItem.Tax = item.Tax;
                                  exchangeItem.Quantity = item.Quantity;
                                  exchangeItem.Total = item.Total;
                                  exchangeItem.Discountvalue = item.DiscountValue;
                                  exchangeItem.Discount = item.Discount;
                                  exchangeItem.Status = item.Status;
                                  // Exchanged items subtract their tax, which sold items add back
                                  // below; for example, item taxes 5 and exchange tax 2 leave 3.
                                  totalTax -= item.Tax;
                                  // A reference that is still empty is saved as an empty string
                                  // rather than null.
                                  if (string.IsNullOrEmpty(exchangeItem.RefOrderId)) exchangeItem.RefOrderId = string.Empty;
                                  var exchangeOrder = MySqlORM.DB.GetRepository<OrderExchangeItems>().InsertOrUpdate(exchangeItem);
                                  exchangeItems.Add(exchangeOrder);
                              }
                              // The original order is flagged HasExchange once at least one
                              // exchange item has been saved, and the new order carries the flag
                              // in memory as well.
                              if (exchangeItems.Any())
                                  MySqlORM.DB.Update<OrderLists>(refOrderId).Set(o => o.HasExchange, 1).ExecuteAffrows();
                              order.ExchangeItems = exchangeItems;
                              if (exchangeItems.Any())
                                  order.HasExchange = 1;

                              #region 增加信用额度
                              // A new credit is built here with a barcode GUID from the snowflake
                              // generator for this machine, linked to the new order with status 0.
                              OrderCredits credit = null;
                              if (credit == null)
                              {
                                  //标识
                                  #region 1.SnowflakeIDGenerator.GetCodeString
                                  string gUId = SnowflakeID.SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
                                  // An odd-length code is left-padded with one zero, so 17
                                  // characters become 18 and the barcode always has an even
                                  // length.
                                  if (gUId.Length % 2 != 0) gUId = "0" + gUId;
                                  credit = new OrderCredits
                                  {
                                      GUID = gUId,
                                      OrderId = order.Id,
                                      Status = 0,
                                      OperatorId = UserId
                                  };
                                  #endregion 1.SnowflakeIDGenerator.GetCodeString
                              }

                              // With a DefinitionId the payment goes to a loyalty customer
                              // instead: their Credits rise by the absolute payment amount, a log
                              // row records it, the balance is read back, and the OrderCredits
                              // object is not saved.
                              if (!string.IsNullOrEmpty(payTransaction.DefinitionId))
                              {
                                  //积分客户
                                  var cus = MySqlORM.DB.Select<LoyaltyCustomers>().Where(g => g.Id == payTransaction.DefinitionId).ToOne();
                                  // A DefinitionId with no matching customer throws, which rolls
                                  // back the whole payment.
                                  if (cus == null) throw new System.IO.InvalidDataException("Customer Not Found");
                                  //积分充值
                                  MySqlORM.DB.Update<LoyaltyCustomers>().Where(g => g.Id == payTransaction.DefinitionId).Set(g => g.Credits + Math.Abs(payTransaction.Amount)).ExecuteAffrows();

                                  var cuslog = new LoyaltyCreditsLogs();
                                  cuslog.TransId = payTransaction.Id;
                                  cuslog.OrderId = payTransaction.OrderId;
                                  cuslog.CustomerId = cus.Id;
                                  // The log records the approved amount, while the balance update
                                  // above uses Amount; both are taken as absolute values.
                                  cuslog.Credits = Math.Abs(payTransaction.ApproveAmount);
                                  cuslog.Type = (sbyte)LoyaltyType.CreditAdd;
                                  cuslog.Notes = payTransaction.Notes;
                                  cuslog.Status = 1;
                                  MySqlORM.DB.GetRepository<LoyaltyCreditsLogs>().InsertOrUpdate(cuslog);

                                  // Reading the customer again after the update gives a balance
                                  // that includes this top-up.
                                  var lcrent = MySqlORM.DB.Select<LoyaltyCustomers>().Where(g => g.Id == payTransaction.DefinitionId).ToOne();
                                  creditBalance = lcrent.Credits;
                              }
                              else
                              {
                                  // Without a loyalty customer, the order credit starts with
                                  // Balance equal to Credit, the absolute payment amount, so −20
                                  // becomes 20, and the transaction row gets OrderCreditRefId
                                  // pointing back at it.
                                  credit.Balance = Math.Abs(payTransaction.Amount);
                                  credit.Credit = Math.Abs(payTransaction.Amount);
                                  credit.TransId = payTransaction.Id;

                                  var resCredit = MySqlORM.DB.GetRepository<OrderCredits>().InsertOrUpdate(credit);
                                  creditBalance = resCredit.Balance;
                                  MySqlORM.DB.Update<Transactions>(payTransaction.Id).Set(t => t.OrderCreditRefId, resCredit.Id).ExecuteAffrows();
                              }
                         

                              // Print data objects are created if missing so the balance, barcode
                              // and paid amount can reach the receipt printer; the barcode is the
                              // credit GUID in both branches.
                              if (orderModel.ReceiptPrintData == null)  orderModel.ReceiptPrintData = new ReceiptPrintDataModel();
                              if (orderModel.OrderCreditPrintData == null) orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel();
                              orderModel.OrderCreditPrintData.OrderCreditBalance = creditBalance;
                                orderModel.OrderCreditPrintData.OrderCreditBarcode = credit.GUID;
                                orderModel.OrderCreditPrintData.OrderCreditPaid = payTransaction.Amount;
                              #endregion
                          }
                          #endregion 交换

                          //保存订单明细
                          var orderItemList = new List<OrderItems>();
                          // Each item is saved, its stock is decremented when tracked, its taxes
                          // are linked, and the saved id and status are copied back into the
                          // cached item.
                          if (orderModel.Order.Items != null)
                          {
                              foreach (var item in orderModel.Order.Items)
                              {
                                  var orderItem = new OrderItems();
                                  orderItem.Id = item.Id;
                                  orderItem.DepartmentId = item.DepartmentId;
                                  orderItem.OrderId = order.Id;
                                  orderItem.CategoryId = item.CategoryId;
                                  orderItem.Name = item.Name;
                                  orderItem.ItemType = (int)item.ItemType;
                                  orderItem.ItemId = item.ItemId;
                                  orderItem.SkuCode = item.SkuCode;
                                  orderItem.BottleDeposit = item.BottleDeposit;
                                  orderItem.IsDiscountable = item.IsDiscountable;
                                  orderItem.Discountvalue = item.DiscountValue;
                                  orderItem.IsEbt = item.IsEbt;
                                  orderItem.IsTaxFree = item.IsTaxFree;
                                  orderItem.Sort = item.Sort;
                                  orderItem.Price = item.Price;
                                  orderItem.Cost = !item.SkuCost.HasValue ? 0 : item.SkuCost.Value;
                                  orderItem.Tax = item.Tax;
                                  orderItem.Quantity = item.Quantity;
                                  orderItem.Total = item.Total;
                                  orderItem.Discountvalue = item.DiscountValue;
                                  orderItem.Discount = item.Discount;
                                  orderItem.Status = item.Status;
                                  totalTax += item.Tax;

                                  #region 库存处理
                                  // Stock falls by the sold quantity only when the item tracks
                                  // stock and has a SkuId, and the update also requires the SKU
                                  // row itself to track stock.
                                  if (item.IsStock == (int)BoolEnum.Yes && !string.IsNullOrEmpty(item.SkuId))
                                  {
                                      MySqlORM.DB.Update<MenuItemSku>(item.SkuId)
                                      .Set(a => a.SkuStock - item.Quantity)
                                      .Where(a => a.IsStock == (int)BoolEnum.Yes)
                                      .ExecuteAffrows();
                                  }
                                  #endregion 库存处理

                                  // DiscountDetail is stored as serialized text.
                                  if (item.DiscountDetail != null)
                                      orderItem.DiscountDetail = SerializeData.Serialize(item.DiscountDetail);
                                  var resul = MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(orderItem);
                                  if (item.Taxes != null && item.Taxes.Any())
                                  {
                                      //保存订单明细相关税费
                                      var orderItemTaxs = new List<OrderItemTax>();
                                      // Taxes are saved after their item so each one can carry the
                                      // item's database id along with the order id.
                                      foreach (var tax in item.Taxes)
                                      {
                                          tax.OrderId = order.Id;
                                          tax.OrderItemId = resul.Id;
                                          var orderTax = MySqlORM.DB.GetRepository<OrderItemTax>().InsertOrUpdate(tax);
                                          orderItemTaxs.Add(orderTax);
                                      }
                                      resul.OrderItemTaxes = orderItemTaxs;
                                  }
                                  orderItemList.Add(resul);
                                  // Writing the saved id back lets the cached copy refer to the
                                  // stored rows.
                                  item.Id = resul.Id;
                                  item.Status = resul.Status;
                              }
                          }
                          //订单明细
                          order.Items = orderItemList;

                          // Lottery lines are saved with status 1 under the request's operator and
                          // shift, and get their saved id written back in the same way as items.
                          var lotterylist = new List<LotteryTransactions>();
                          if (orderModel.Order.Lotteries != null)
                          {
                              foreach (var item in orderModel.Order.Lotteries)
                              {
                                  var lottery = new LotteryTransactions();
                                  lottery.Id = item.Id;
                                  lottery.OrderId = order.Id;
                                  lottery.TransactionType = item.TransactionType;
                                  lottery.VendorId = item.VendorId;
                                  lottery.Price = item.Price;
                                  lottery.Quantity = item.Quantity;
                                  lottery.Total = item.Total;
                                  lottery.OperatorId = this.UserId;
                                  lottery.ShiftId = this.ShiftId;
                                  lottery.Status = 1;
                                  var lot = MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(lottery);
                                  lotterylist.Add(lot);
                                  item.Id = lot.Id;
                              }
                          }
                          //彩票
                          order.Lotteries = lotterylist;
                      });
                      var operators = MySqlORM.DB.Select<Users>().Where(u => u.Id == order.OperatorId).ToOne();
                      if (operators != null) order.OperatorName = operators.Name;
                      //查询交易记录
                      var transaction = MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == order.Id).Where(t => t.Status == (sbyte)TransactionStatus.Completed)
                      .Where(t => t.TransType == (sbyte)TransactionType.Pay)
                      .Include(t => t.Terminal)
                      .ToList();
                      //1.更新主订单价格信息，计算调整费用
                      var AdjustFee = orderPayService.GetAdjustFees(orderModel, transaction, orderModel.Order);
                      //更新调整费
                      var upres = MySqlORM.DB.Update<OrderLists>(order.Id).Set(o => o.AdjustFee, AdjustFee).ExecuteAffrows();
                      //2.获取CDP
                      decimal total = orderModel.Order.Total;
                      // Totals are recomputed from every completed pay transaction of the order,
                      // earlier ones included, so split payments add up; CDP values are negative
                      // and SDP values positive.
                      decimal totalCDP = transaction.Sum(p => p.CDP);
                      decimal totalSDP = transaction.Sum(p => p.SDP);
                      //统计已支付金额
                      decimal paid = transaction.Sum(p => p.ApproveAmount);
                      // For example, total 100, paid 97 and totalCDP −3 give 100 − (97 + 3) = 0
                      // still owed.
                      total = total - (paid - totalCDP);
                      //返回前端
                      orderModel.Order.Transactions = transaction;
                      orderModel.Order.AdjustFee = AdjustFee;
                      orderModel.Order.TotalPaid = paid;
                      // The reported tax is the net of item and exchange taxes from this payment,
                      // as an absolute value.
                      orderModel.Order.Tax = Math.Abs(totalTax);
                      orderModel.Order.TotalCDP = transaction.Sum(o => o.CDP);
                      orderModel.Order.SDP = transaction.Sum(o => o.SDP);
                      // EBT tender payments and items flagged IsEbt 1 are summed separately for
                      // the front end.
                      orderModel.Order.EbtPaid = transaction.Where(t=>t.TenderType ==(int)TendeyType.EBT).Sum(p => p.ApproveAmount);
                      if(orderModel.Order.Items != null)
                      {
                          orderModel.Order.EbtItemTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Total);
                          orderModel.Order.EbtTaxTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Tax);
                      }                     
                      // The summed CDP and SDP are written to the order row and mirrored in the
                      // returned model.
                      MySqlORM.DB.Update<OrderLists>().Set(o => o.CDP, totalCDP).Set(o => o.SDP, totalSDP).Where(o => o.Id ==  order.Id ).ExecuteAffrows();

                      orderModel.Order.CDP = totalCDP;
                      orderModel.Order.SDP = totalSDP;

                      if(transaction != null)
                      {
                          var totalUpda = transaction.Where(t => t.Status == (int)TransactionStatus.Completed)
                                          .Where(t => t.TransType == (int)TransactionType.Pay)
                                          .Sum(o => o.ApproveAmount);

                          // TotalPaid on the order row becomes the sum of approved amounts across
                          // completed pay transactions.
                          MySqlORM.DB.Update<OrderLists>(order.Id).Set(o => o.TotalPaid, totalUpda).ExecuteAffrows();
                      }

                      //3.更新订单支付状态，并获取订单打印后任务
                      Task task = null;
                      // A status result of 1 schedules receipt printing; a ReceiptPrintConfirm
                      // parameter set to Yes or No skips it, so printing here happens only when
                      // that parameter is missing or has another value.
                      if (orderPayService.ValifyOrderStatus(orderModel, transaction) == 1)
                      {
                          //更新以后订单为创建订单，打印的时候重新生成订单
                          task = Task.Run(() =>
                          {
                              if (orderModel.OrderCreditPrintData == null) orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel();
                              orderModel.OrderCreditPrintData.OrderCreditBalance = creditBalance;
                              //订单未支付结清，打印付款小票
                              var settingsParameters = ParameterCache.Parameters.FirstOrDefault(p => p.Key == "ReceiptPrintConfirm");
                              if (settingsParameters != null && Convert.ToInt16(settingsParameters.Value) == (int)PrintReceiptConfirm.Yes)
                              {
                                  return null;
                              }
                              else if (settingsParameters != null && Convert.ToInt16(settingsParameters.Value) == (int)PrintReceiptConfirm.No)
                              {
                                  return null;
                              }
                              var PrintService = new PrinterService(StationId);
                              // The printer returns the model, which replaces the captured
                              // orderModel, so what is cached and returned is what was printed.
                              orderModel = PrintService.PrintCreditPayReceipt(orderModel);
                              return orderModel;
                          });
                      }
                      //等待打印任务
                      if (task != null)
                      {
                          // Blocking on the print task makes the response wait for the receipt,
                          // and print errors surface in the catch below.
                          task.GetAwaiter().GetResult();
                      }
                      // Caching runs in the background and is not awaited: the model goes to the
                      // RedisData table, where a failure is only logged, and then to Redis with an
                      // expiry of RedisOrderSaveDays days.
                      Task.Run(() =>
                      {
                          try
                          {
                              var redisData = new RedisData();
                              redisData.RedisKey = key;
                              redisData.Data = SerializeData.Serialize(orderModel);
                              MySqlORM.DB.GetRepository<RedisData>().InsertOrUpdate(redisData);
                          }
                          catch (Exception ex)
                          {
                              LogRecorder.WriteLog(ex.Message);
                          }
                          CSRedisORM.DB.Set(key, orderModel);
                          CSRedisORM.DB.Expire(key, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
                      });
                      // On success the response carries the updated order model with its
                      // transactions, totals and print data.
                      result = ResponseBuilder.WithRouter(this.Router).Success(orderModel);
                  }
                  catch (Exception e)
                  {
                      // Any failure in the saving steps, including rolled-back transaction errors
                      // and print errors, is returned with code 402 and the order model as it
                      // stood at that point.
                      result = ResponseBuilder.WithRouter(this.Router).WithCode(402).WithData(orderModel).Error(e.Message);
                  }
                  #endregion
              }

              return result;
          }

          /// <summary>
          /// 作废信用支付
          /// </summary>
          /// <returns></returns>
          public string Void()
          {
              // Turns the posted transaction into a void of itself: status and type become Void,
              // TransRefId points at the original Id, and the current operator and shift are
              // stamped on it.
              var transaction = SerializeData.DeserializeObject<TransactionModel>(this.Data);
              var trans = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == transaction.Id).ToOne();
              transaction.OperatorId = UserId;
              transaction.Status = (sbyte)TransactionStatus.Void;
              transaction.TransType = (sbyte)TransactionType.Void;
              transaction.TransRefId = transaction.Id;
              transaction.ShiftId = ShiftId;
              //站点信息
              var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == transaction.StationId).ToOne();
              if (station == null)
              {
                  return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
              }
              else if (transaction == null)
              {
                  return ResponseBuilder.WithRouter(Router).Error("Transaction Not Found");
              }
              else if (string.IsNullOrEmpty(transaction.OrderId))
              {
                  return ResponseBuilder.WithRouter(Router).Error("Order Not Found");
              }
              else
              {
                  // The order is read from Redis first and from the RedisData table once the key
                  // has expired, which is why Pay writes to both.
                  var key = transaction.RedisId;
                  //获取订单
                  var redisOrder = CSRedisORM.DB.Get(key);
                  if (redisOrder == null)
                  {
                      var redisData = MySqlORM.DB.Select<RedisData>().Where(d => d.RedisKey == key).ToOne();
                      if (redisData != null && redisData.Data != null)
                          redisOrder = redisData.Data;
                  }
                  if (redisOrder == null)
                  {
                      return ResponseBuilder.WithRouter(Router).Error("Order Not Found");
                  }
                  var orderModel = SerializeData.DeserializeObject<OrderModel>(redisOrder);
                  // The original transaction row and the voiding operator are attached for the
                  // void receipt.
                  orderModel.OrderTransaction = MySqlORM.DB.Select<Transactions>().Where(u => u.Id == transaction.Id).ToOne(); 
                  orderModel.Order.Operator = MySqlORM.DB.Select<Users>().Where(u => u.Id == transaction.OperatorId).ToOne();

                  // The void is executed first; only a result with an Id continues, otherwise its
                  // Notes, or Transaction Not Found, become the error.
                  var paymentService = new TransactionService(transaction);
                  var result = paymentService.Execute();
                  if (result != null && result.Id != null && !string.IsNullOrEmpty(result.Id))
                  {
                      #region 消费金额在日结账的时候会重新统计
                      if (transaction != null && transaction.Id != null)
                          MySqlORM.DB.Update<Transactions>().Set(t => t.Status == (int)TransactionStatus.Void).Where(t => t.Id == transaction.Id).ExecuteAffrows();
                      #endregion
                      //获取调整费
                      var paymentAll = MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == transaction.OrderId)
                                    .Where(t => t.TransType == (int)TransactionType.Pay)
                                    .Where(t => t.Status == (int)TransactionStatus.Completed)
                                    .Include(t => t.Terminal)
                                    .ToList();
                      // The remaining completed payments drive the new adjust fee, paid total and
                      // CDP and SDP totals, which are written to the order row.
                      orderModel.Order.Transactions = paymentAll;
                      orderModel.Order.TotalPaid = paymentAll.Sum(p => p.ApproveAmount);
                      var AdjustFee = orderPayService.GetAdjustFees(orderModel, paymentAll, orderModel.Order);
                      MySqlORM.DB.Update<OrderLists>(transaction.OrderId).Set(o => o.AdjustFee, AdjustFee).ExecuteAffrows();
                      //2.获取CDP
                      decimal total = orderModel.Order.Total;
                      decimal totalCDP = paymentAll.Sum(p => p.CDP);
                      // Unlike Pay, only positive SDP values are summed here, and the returned CDP
                      // is reset to 0 while TotalCDP keeps the sum.
                      decimal totalSDP = paymentAll.Where(t => t.SDP > 0).Sum(p => p.SDP);
                      decimal paid = paymentAll.Sum(p => p.ApproveAmount);
                      total = total - (paid - totalCDP);
                      //返回前端
                      orderModel.Order.AdjustFee = AdjustFee;
                      orderModel.Order.Transactions = paymentAll;
                      orderModel.Order.TotalPaid = paymentAll.Sum(p => p.ApproveAmount);
                      orderModel.Order.EbtPaid = paymentAll.Where(t => t.TenderType == (int)TendeyType.EBT).Sum(p => p.ApproveAmount);
                      orderModel.Order.TotalCDP = totalCDP;
                      orderModel.Order.SDP = totalSDP;
                      orderModel.Order.CDP = 0;
                      if (orderModel.Order.Items != null)
                      {
                          orderModel.Order.EbtItemTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Total);
                          orderModel.Order.EbtTaxTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Tax);
                          //处理库存
                          foreach (var item in orderModel.Order.Items)
                          {
                              // Each item's stock is handed back through OrderService.ReturnStock.
                              OrderService.ReturnStock(item);
                          }
                      }
                      MySqlORM.DB.Update<OrderLists>().Set(o => o.CDP, totalCDP).Set(o => o.SDP, totalSDP).Where(o => o.Id == orderModel.Order.Id).ExecuteAffrows();
                      //3.更新订单支付状态，并获取订单打印后任务
                      var task = orderPayService.ValifyOrderStatus(orderModel, paymentAll);

                      // The voided order is cached in the background in both the RedisData table
                      // and Redis, with the same expiry as in Pay.
                      Task.Run(() =>
                      {
                          var redisData = new RedisData();
                          redisData.RedisKey = key;
                          redisData.Data = SerializeData.Serialize(orderModel);
                          MySqlORM.DB.GetRepository<RedisData>().InsertOrUpdate(redisData);
                          CSRedisORM.DB.Set(key, orderModel);
                          CSRedisORM.DB.Expire(key, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
                      });
                      //打印订单
                      var paySuccess = new OrderService();
                      //loy
                      paySuccess.LoyaltyVoid(orderModel);
                      // Loyalty effects are reversed before the void receipt is printed, and the
                      // response carries the model recalculated by OrderService.CalculateOrder.
                      var PrintService = new PrinterService(StationId);
                      PrintService.PrintVoidReceipt(orderModel);
                      orderModel = paySuccess.CalculateOrder(orderModel);
                      return ResponseBuilder.WithRouter(this.Router).Success(orderModel);
                  }
                  else
                  {
                      //返回数据
                      return this.ResponseBuilder.WithRouter(Router).Error(result == null ? "Transaction Not Found" : result.Notes);
                  }
              }
          }
      }
  }

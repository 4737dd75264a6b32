/*
 * Handles shift records for a station: generic lookup, list, create, update and delete, plus
 * opening, closing, checking and reprinting shifts. The constructor copies the request fields into
 * properties that every method reads, and it sets up one ResponseBuilder that turns each result
 * into the returned string. A shift with Status 0 is open and one with Status 1 is closed. ShiftIn
 * creates the open row for a station, and ShiftOut later totals the station's records, closes that
 * row and assigns its Id to the records. Print rebuilds the same report for a closed shift from
 * the records assigned to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Dynamic.Json;
using FreeSql;
using FreeSql.DataAnnotations;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telviRo.Common;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Model.Terminal;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using DB = telviRo.Common.DB;

namespace telviRo.Repository.Board
{
    public class ShiftRepository
    {
        /// <summary>
        /// Shared by all methods; recall and station are set once here, and each method then adds
        /// the router and builds a Success or Error string.
        /// </summary>
        private ResponseBuilder ResponseBuilder { set; get; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public string StationId { get; set; }
        public bool IsLogin { get; set; } = false;
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public ShiftRepository(RequestModel request)
        {
            // Runs before any property is set. It throws when IsLogin is false and the request
            // method is listed in IgnoreLogin, with a null method matched as an empty string.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A null station becomes an empty string. ShiftOut and CheckShift filter on this
            // value, and PrinterService is built from it.
            StationId = request.StationId?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            // The recall value is also null-coalesced, so the builder never receives a null for
            // either setting.
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        // Basic Func

        public string GetOne(string id)
        {
            // ToOne yields null when no row has this Id, and that case becomes an Error response
            // instead of an exception.
            var BoardShiftListsData = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(item => item.Id == id).ToOne();
            if (BoardShiftListsData != null) { return ResponseBuilder.WithRouter(Router).Success(BoardShiftListsData, "", 0); }
            else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Reads paging and filtering from the query string in Parameters and returns one page of
        /// shifts, with the related Operator included, plus the total number of matching rows.
        /// </summary>
        public string GetAll()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // Page defaults to 0, which turns paging off at the Page call below. For example
            // "page=2&perpage=10" returns rows 11–20, while a missing or non-numeric page returns
            // every matching row.
            int page = int.TryParse(query.Get("page"), out var tmpPage) ? tmpPage : 0;
            int perPage = int.TryParse(query.Get("perpage"), out var tmpPerPage) ? tmpPerPage : 10;
            var filterStr = query.Get("filter");
            // The filter value must be JSON in the shape of FreeSql's DynamicFilterInfo. It is
            // applied only when it contains at least one condition.
            if (filterStr != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);

            var Select = DB.MySqlORM.DB.Select<BoardShiftLists>().Include(u => u.Operator);

            if (filter != null && filter.Filters.Count > 0)
            {
                Select.WhereDynamicFilter(filter);
            }

            // The count is taken before paging, so Total is the full number of matching rows and
            // not the size of the page.
            Select.Count(out var Total);
            if (page > 0 && perPage > 0) Select.Page(page, perPage);

            // The sort is descending on Id. It is part of the query that ToList executes.
            Select.OrderByDescending(c => c.Id);
            var BoardShiftListsData = Select.ToList();

            return ResponseBuilder.WithRouter(Router).WithTotal(Total).Success(BoardShiftListsData, "", 0);
        }

        public string Create()
        {
            // The request body is deserialized into a shift entity. The local Data hides the
            // string property, so this.Data is used to reach the raw body.
            var Data = SerializeData.DeserializeObject<BoardShiftLists>(this.Data);
            // The repository's InsertOrUpdate inserts the entity or updates the row with the same
            // primary key. Create and UpdateOrCreate therefore run the same code and differ only
            // in the error text.
            var BoardShiftListsData = DB.MySqlORM.DB.GetRepository<BoardShiftLists>().InsertOrUpdate(Data);
            if (BoardShiftListsData != null) { return ResponseBuilder.WithRouter(Router).Success(BoardShiftListsData, "", 0); }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        public string Update()
        {
            var Data = SerializeData.DeserializeObject<BoardShiftLists>(this.Data);
            // SetSource updates the row matched by the entity's primary key. The response carries
            // the affected-row count, and 0 rows becomes an Error.
            var BoardShiftListsData = DB.MySqlORM.DB.Update<BoardShiftLists>().SetSource(Data).ExecuteAffrows();
            if (BoardShiftListsData > 0) { return ResponseBuilder.WithRouter(Router).Success(BoardShiftListsData, "", 0); }
            else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            var Data = SerializeData.DeserializeObject<BoardShiftLists>(this.Data);
            var BoardShiftListsData = DB.MySqlORM.DB.GetRepository<BoardShiftLists>().InsertOrUpdate(Data);
            if (BoardShiftListsData != null) { return ResponseBuilder.WithRouter(Router).Success(BoardShiftListsData, "", 0); }
            else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // On success the response echoes the id that was passed in, not the deleted row.
            var BoardShiftListsData = DB.MySqlORM.DB.Delete<BoardShiftLists>().Where(item => item.Id == id).ExecuteAffrows();
            if (BoardShiftListsData > 0) { return ResponseBuilder.WithRouter(Router).Success(id, "", 0); }
            else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

        /// <summary>
        /// Reports whether the station named by the "stationId" query parameter has an open shift:
        /// 1 when it does and 0 when it does not. A missing parameter is read as an empty station
        /// id.
        /// </summary>
        public string ShiftStatus()
        {
            BoardShiftLists ShiftList = null;
            NameValueCollection query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string stationId = query.Get("stationId") == null ? "" : query.Get("stationId");
            Users? user = DB.MySqlORM.DB.Select<Users>().Where(u => u.Id == UserId).ToOne();
            ShiftList = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(s => s.StationId == stationId).Where(s => s.Status == 0).ToOne();
            if (ShiftList == null)
            {
                return ResponseBuilder.WithRouter(Router).Success(0, "", 0);
            }
            else
            {
                return ResponseBuilder.WithRouter(Router).Success(1, "", 0);
            }
        }
        /// <summary>
        /// Opens a shift for the station given in the query string. Each station may have only one
        /// open shift.
        /// </summary>
        public string ShiftIn()
        {
            BoardShiftLists ShiftList = null;
            NameValueCollection query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            string stationId = query.Get("stationId") == null ? "" : query.Get("stationId");
            Users? user = DB.MySqlORM.DB.Select<Users>().Where(u => u.Id == UserId).ToOne();
            // The check for an existing Status 0 row comes before the insert. A second shift-in
            // call therefore gets "Shift In Already" and does not create a duplicate open shift.
            ShiftList = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(s => s.StationId == stationId).Where(s => s.Status == 0).ToOne();
            if (ShiftList == null)
            {
                // The operator is the user found by the request's UserId. If no user matches,
                // reading user.Id throws.
                BoardShiftLists shift = new BoardShiftLists()
                {
                    OperatorId = user.Id,
                    StationId = stationId,
                    StartDatetime = DateTime.Now,
                    Status = 0
                };
                ShiftList = DB.MySqlORM.DB.GetRepository<BoardShiftLists>().InsertOrUpdate(shift);
            }
            else
            {
                return ResponseBuilder.WithRouter(Router).Error("Shift In Already");
            }
            if (ShiftList != null) { return ResponseBuilder.WithRouter(Router).Success(ShiftList, "", 0); }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Closes the station's open shift and prints its close report, returning the printer
        /// result. It reads the station from the StationId property, not from the query string.
        /// </summary>
        public string ShiftOut()
        {
            BoardShiftLists? ShiftList = null;
            BoardShiftLists? responseBoardShiftLists = null;
            decimal AuditTotal = 0;

            dynamic data = DJson.Parse(Data);
            // The body is parsed as dynamic JSON, and AuditTotal is the counted cash it supplies,
            // with 0 when that field is null.
            if (data != null) AuditTotal = data["AuditTotal"] ??= 0;

            // With no open shift for this station, there is nothing to close, and the method
            // returns an Error before any totals are computed.
            ShiftList = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(u => u.Status == 0).Where(u => u.StationId == StationId).ToOne();
            if (ShiftList == null)
            {
                return ResponseBuilder.WithRouter(Router).Error("Shift Out Already");
            }

            // Each of these queries takes active (Status 1) records of this station that either
            // carry this shift's Id or have no ShiftId yet. Unassigned records are counted here
            // and then stamped with the shift Id below.
            List<BoardShiftTansactions> BoardShiftTansactions = DB.MySqlORM.DB.Select<BoardShiftTansactions>().Where(u => u.ShiftId == ShiftList.Id || string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId)
                .Where(u => u.Status == 1)
                .ToList();
            List<Transactions> Transactions = DB.MySqlORM.DB.Select<Transactions>().Where(u => u.ShiftId == ShiftList.Id || string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId)
                .Where(u => u.Status == 1)
                .ToList();
            List<LotteryTransactions> lotteryTransactions = DB.MySqlORM.DB.Select<LotteryTransactions>().Where(u => u.ShiftId == ShiftList.Id || string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId)
                .Where(u => u.Status == 1)
                .ToList();
            // Keys are either fixed strings or enum values, so each label appears at most once.
            // Add would throw if the same key were added twice.
            var movementReport = new Dictionary<dynamic, decimal?>();
            // This covers refunds of every tender type. The cash-only refund total is computed
            // separately further down.
            var RefundTotal = Transactions.Where(t => t.TransType == (int)TransactionEnum.TransType.Refund)
                                .Sum(t => t.ApproveAmount);

            decimal cashIn = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.CashIn).Sum(s => s.Amount);
            decimal cashOut = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.CashOut).Sum(s => s.Amount);
            decimal safeDrop = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.SafeDrop).Sum(s => s.Amount);
            decimal payout = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.Payout).Sum(s => s.Amount);

            // The order totals and item quantities gathered here are stored on the shift row. The
            // report's "Sales Total" instead sums the approved amounts of the transactions.
            List<OrderLists> Orders = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.StationId == StationId)
                .Where(o => o.ShiftId == ShiftList.Id || string.IsNullOrEmpty(o.ShiftId))
                .Where(o => o.Status == 1)
                .IncludeMany(o => o.Items)
                .ToList();
            var itemQ = 0;
            var salesTotal = 0.0M;
            foreach (var item in Orders)
            {
                salesTotal += item.Total;
                foreach (var _item in item.Items)
                {
                    itemQ += _item.Quantity;
                }
            }

            movementReport.Add("Cash In", cashIn);
            movementReport.Add("Sales Total", Transactions.Sum(t => t.ApproveAmount));

            // Adds one report entry per TenderType value. CreditCard is split into one entry per
            // TerminalTenderTypeName, matched where the transaction's TenderName equals that enum
            // member's name. Every other tender type is keyed by its enum value.
            foreach (var item in Enum.GetValues(typeof(TransactionEnum.TenderType)))
            {
                if ((int)item == (int)TransactionEnum.TenderType.CreditCard)
                {
                    foreach (var tenderType in Enum.GetValues(typeof(TransactionEnum.TerminalTenderTypeName)))
                    {
                        var BoardShiftTransactions = Transactions.Where(t => t.TenderType == (int)TransactionEnum.TenderType.CreditCard).Where(t => t.TenderName == tenderType.ToString()).Where(u => u.ShiftId == ShiftList.Id || string.IsNullOrEmpty(u.ShiftId)).Where(u => u.StationId == StationId).Sum(t => t.ApproveAmount);
                        movementReport.Add(tenderType, BoardShiftTransactions);
                    }
                }
                else
                {
                    var BoardShiftTransactions = Transactions.Where(t => t.TenderType == (int)item).Where(u => u.ShiftId == ShiftList.Id || string.IsNullOrEmpty(u.ShiftId)).Where(u => u.StationId == StationId).Sum(t => t.ApproveAmount);
                    movementReport.Add(item, BoardShiftTransactions);
                }
            }

            // Expected cash in the drawer is cash payments + cash in − cash refunds − safe drops −
            // lotto sales. For example, 500 + 100 − 20 − 200 − 30 = 350.
            var cashOutTotal = Transactions.Where(t => t.TransType == (int)TransactionEnum.TransType.Payment).Where(t => t.TenderType == (int)TransactionEnum.TenderType.Cash).Sum(t => t.ApproveAmount);
            var refundCashTotal = Transactions.Where(t => t.TransType == (int)TransactionEnum.TransType.Refund).Where(t => t.TenderType == (int)TransactionEnum.TenderType.Cash).Sum(t => t.ApproveAmount);

            var lottoIn = lotteryTransactions.Where(t => t.TransactionType == (int)LottoEnum.TransactionType.REFUND).Sum(t => t.Total);
            var lottoOut = lotteryTransactions.Where(t => t.TransactionType == (int)LottoEnum.TransactionType.SALES).Sum(t => t.Total);
            cashOutTotal += cashIn;
            cashOutTotal -= refundCashTotal;
            cashOutTotal -= safeDrop;
            cashOutTotal -= lottoOut;

            movementReport.Add("SafeDrop", safeDrop);
            movementReport.Add("Payout", payout);
            movementReport.Add("Refund", RefundTotal);
            movementReport.Add("Cash Out", cashOutTotal);
            // The received and difference lines appear only when a positive audit total was sent.
            // For example, with 350 expected and 340 counted, the difference is 10.
            if (AuditTotal > 0)
            {
                movementReport.Add("Cash Received", AuditTotal);
                movementReport.Add("Cash Difference", cashOutTotal - AuditTotal);
            }
            movementReport.Add("Lotto In", lottoIn);
            movementReport.Add("Lotto Out", lottoOut);

            // The shift update, the ShiftId stamping and the re-read run in one database
            // transaction. If one step throws, none of the updates is kept.
            DB.MySqlORM.DB.Transaction(() =>
            {
                // Closing sets Status 1 and EndDatetime and stores the totals computed above.
                // Because of this, the shift no longer matches the open-shift queries in ShiftIn,
                // ShiftStatus and CheckShift.
                DB.MySqlORM.DB.Update<BoardShiftLists>()
                    .Set(a => a.CashIn == cashIn).Set(a => a.CashOut == cashOut).Set(a => a.SafeDrop == safeDrop).Set(a => a.Payout == payout).Set(a => a.ItemsQuantity == itemQ).Set(a => a.SalesTotal == salesTotal)
                    .Set(a => a.AuditTotal == AuditTotal)
                    .Set(a => a.EndDatetime == DateTime.Now)
                    .Set(a => a.Status == 1).Where(a => a.Id == ShiftList.Id).ExecuteAffrows();
                // Each update assigns this shift's Id to every row of the station that still has
                // no ShiftId, whatever its status. Later reports then find these rows by exact
                // ShiftId, as Print does.
                DB.MySqlORM.DB.Update<BoardShiftTansactions>().Set(a => a.ShiftId == ShiftList.Id).Where(u => string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId).ExecuteAffrows();
                DB.MySqlORM.DB.Update<OrderLists>().Set(a => a.ShiftId == ShiftList.Id).Where(u => string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId).ExecuteAffrows();
                DB.MySqlORM.DB.Update<Transactions>().Set(a => a.ShiftId == ShiftList.Id).Where(u => string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId).ExecuteAffrows();
                DB.MySqlORM.DB.Update<LotteryTransactions>().Set(a => a.ShiftId == ShiftList.Id).Where(u => string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId).ExecuteAffrows();
                DB.MySqlORM.DB.Update<OrderItemRefundSummary>().Set(a => a.ShiftId == ShiftList.Id).Where(u => string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId).ExecuteAffrows();
                DB.MySqlORM.DB.Update<OrderExchangeItems>().Set(a => a.ShiftId == ShiftList.Id).Where(u => string.IsNullOrEmpty(u.ShiftId))
                .Where(u => u.StationId == StationId).ExecuteAffrows();
                // The shift is read back inside the transaction, and a null result makes the
                // method return "Create Failed" instead of printing.
                responseBoardShiftLists = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(a => a.Id == ShiftList.Id).ToOne();
            }
            );
            SettingStations? Stations = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == StationId).ToOne();
            Users? user = DB.MySqlORM.DB.Select<Users>().Where(s => s.Id == UserId).ToOne();
            // This check runs after the transaction has committed. A missing user throws here, but
            // the shift stays closed and the records stay assigned.
            if (user == null) throw new Exception("User Not Found");

            var obj = new OrderModel();
            obj.ShiftReport = movementReport;
            obj.Order = new();
            obj.Order.StationId = StationId;
            // The printed date is the shift's CreatedAt, not the close time.
            obj.CurrentDateTime = ShiftList.CreatedAt;
            obj.Order.StationName = Stations.Name;
            obj.Order.OperatorName = user.Name;

            if (responseBoardShiftLists != null)
            {
                /// Printer - Close Shift Report
                var printerService = new PrinterService(StationId);
                // Printing happens after the commit, so the result of the print does not affect
                // the closed shift.
                var printResultShiftReport = printerService.PrintCloseShiftReceipt(obj);
                return ResponseBuilder.WithRouter(Router).Success(printResultShiftReport, "", 0);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Reprints the close report of an existing shift whose Id is the raw request body.
        /// </summary>
        public string Print()
        {
            // If no shift has this Id, shiftData is null, and the next query throws when it reads
            // shiftData.Id.
            BoardShiftLists shiftData = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(s => s.Id == Data).ToOne();

            var movementReport = new Dictionary<dynamic, decimal?>();
            // Unlike ShiftOut, these queries match the ShiftId exactly. Only records stamped when
            // the shift closed are counted.
            List<BoardShiftTansactions> BoardShiftTansactions = DB.MySqlORM.DB.Select<BoardShiftTansactions>().Where(u => u.ShiftId == shiftData.Id)
                .Where(u => u.StationId == shiftData.StationId)
                .Where(u => u.Status == 1)
                .ToList();
            List<Transactions> Transactions = DB.MySqlORM.DB.Select<Transactions>().Where(u => u.ShiftId == shiftData.Id)
                .Where(u => u.StationId == shiftData.StationId)
                .Where(u => u.Status == 1)
                .ToList();
            List<LotteryTransactions> lotteryTransactions = DB.MySqlORM.DB.Select<LotteryTransactions>().Where(u => u.ShiftId == shiftData.Id)
                .Where(u => u.StationId == shiftData.StationId)
                .Where(u => u.Status == 1)
                .ToList();

            var RefundTotal = Transactions.Where(t => t.TransType == (int)TransactionEnum.TransType.Refund)
                                .Sum(t => t.ApproveAmount);
            var CashInAmount = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.CashIn).Sum(s => s.Amount);
            var SafeDropAmount = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.SafeDrop).Sum(s => s.Amount);
            var PayoutAmount = BoardShiftTansactions.Where(u => u.Type == (int)ShiftEnums.ShiftTransactionType.Payout).Sum(s => s.Amount);

            movementReport.Add("Cash In", CashInAmount);
            // The totals below repeat ShiftOut's calculations over the shift's own records. The
            // cash formula is the same, so a reprint gives the same "Cash Out" as the original
            // close as long as the records have not changed.
            movementReport.Add("Sales Total", Transactions.Sum(t => t.ApproveAmount));

            foreach (var item in Enum.GetValues(typeof(TransactionEnum.TenderType)))
            {
                if ((int)item == (int)TransactionEnum.TenderType.CreditCard)
                {
                    foreach (var tenderType in Enum.GetValues(typeof(TransactionEnum.TerminalTenderTypeName)))
                    {
                        var BoardShiftTransactions = Transactions.Where(t => t.TenderType == (int)TransactionEnum.TenderType.CreditCard).Where(t => t.TenderName == tenderType.ToString()).Where(u => u.ShiftId == shiftData.Id).Where(u => u.StationId == shiftData.StationId).Sum(t => t.ApproveAmount);
                        movementReport.Add(tenderType, BoardShiftTransactions);
                    }
                }
                else
                {
                    var BoardShiftTransactions = Transactions.Where(t => t.TenderType == (int)item).Where(u => u.ShiftId == shiftData.Id).Where(u => u.StationId == shiftData.StationId).Sum(t => t.ApproveAmount);
                    movementReport.Add(item, BoardShiftTransactions);
                }
            }

            var cashOutTotal = Transactions.Where(t => t.TransType == (int)TransactionEnum.TransType.Payment).Where(t => t.TenderType == (int)TransactionEnum.TenderType.Cash).Sum(t => t.ApproveAmount);
            var refundCashTotal = Transactions.Where(t => t.TransType == (int)TransactionEnum.TransType.Refund).Where(t => t.TenderType == (int)TransactionEnum.TenderType.Cash).Sum(t => t.ApproveAmount);
            var lottoOut = lotteryTransactions.Where(t => t.TransactionType == (int)LottoEnum.TransactionType.SALES).Sum(t => t.Total);
            var lottoIn = lotteryTransactions.Where(t => t.TransactionType == (int)LottoEnum.TransactionType.REFUND).Sum(t => t.Total);

            cashOutTotal += CashInAmount;
            cashOutTotal -= refundCashTotal;
            cashOutTotal -= SafeDropAmount;
            cashOutTotal -= lottoOut;

            movementReport.Add("SafeDrop", SafeDropAmount);
            movementReport.Add("Payout", PayoutAmount);
            movementReport.Add("Refund", RefundTotal);
            movementReport.Add("Cash Out", cashOutTotal);
            movementReport.Add("Lotto In", lottoIn);
            movementReport.Add("Lotto Out", lottoOut);
            // Instead of the received and difference lines, the reprint shows the audit total
            // stored on the shift, which is 0 when none was sent at close.
            movementReport.Add("Audit Total", shiftData.AuditTotal);

            SettingStations? Stations = DB.MySqlORM.DB.Select<SettingStations>()
            .Where(s => s.Id == shiftData.StationId).ToOne();
            // The operator name comes from the operator saved on the shift, not from the user
            // making the request.
            Users? shiftUser = DB.MySqlORM.DB.Select<Users>().Where(s => s.Id == shiftData.OperatorId).ToOne();

            var obj = new OrderModel
            {
                ShiftReport = movementReport,
                Order = new()
            };
            obj.Order.StationId = shiftData.StationId;
            obj.CurrentDateTime = shiftData.CreatedAt;
            obj.Order.StationName = Stations.Name;
            obj.Order.OperatorName = shiftUser.Name;

            // The printer is chosen by the request's station, while the station name on the report
            // comes from the shift's own station.
            var printerService = new PrinterService(StationId);
            var printResultShiftReport = printerService.PrintCloseShiftReceipt(obj);
            return ResponseBuilder.WithRouter(Router).Success(printResultShiftReport, "", 0);
        }

        /// <summary>
        /// Returns the station's open shift, or Success with a null value when none is open.
        /// </summary>
        public string CheckShift()
        {
            BoardShiftLists? ShiftList = null;
            ShiftList = DB.MySqlORM.DB.Select<BoardShiftLists>().Where(u => u.Status == 0).Where(u => u.StationId == StationId).ToOne();
            return ResponseBuilder.WithRouter(Router).Success(ShiftList, "", 0);
        }
    }
}

/*
 * Turns order, shift, refund and label data into rendered receipt images, then emails them,
 * returns them as a Base64 preview, or sends them to a USB or network printer. Nearly every method
 * follows one path. It finds the station, either through StationId or through a station id carried
 * in the model, and loads that station's receipt or label printer with its template. It attaches
 * the template modules read once in the constructor and fills the model with store information, a
 * parsed language list and any transaction details. It then picks the template module whose Key
 * matches the receipt kind. Rendering uses a new TemplateService per call: SetMisc or SetPrinter
 * where used, then SetPageSize and SetTemplate, then CreateImage or CreateImageToBase64. Physical
 * output goes through GetPrinter and then SetCopy, PrintImage, FullPaperCut and Print. Lookup
 * failures come back as Code 400 with a Message, and exceptions are caught inside each print
 * method instead of reaching the caller.
 */
using telviRo.Common;
using telviRo.Common.Enum;
using telviRo.Entity;
using telviRo.Model;
using System.Drawing;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.RazorTemplate;
using Newtonsoft.Json;
using telviRo.ShareData;
using telviRo.Common.Extensions;
using telviRo.Common.Helper;
using telviRo.melraViaPrinter.UsbPrinter;
using telviRo.Entity.Model;
using System.Drawing.Imaging;
using System.IO.Compression;
using DB = telviRo.Common.DB;

namespace telviRo.Repository.Services
{
    /// <summary>
    /// Keeps only the station id and a snapshot of template modules between calls. Each print
    /// method creates its own TemplateService and its own printer object, so nothing rendered or
    /// queued carries over from one call to the next.
    /// </summary>
    public class PrinterService
    {
        /// <summary>
        /// EmailReceipt, PrintReceipt, PrintMergePayReceipt and PrintKitchen look the station up
        /// with this value. The other print methods ignore it and read a station id from the model
        /// they receive, so it must be set before calling those four.
        /// </summary>
        public string StationId { get; set; }

        /// <summary>
        /// Filled once in the constructor with every DevicePrintersTemplatesModules row. The
        /// methods filter it by the printer's TemplateId, so module changes written to the database
        /// after this instance was built are not seen until a new PrinterService is created.
        /// PrintKitchen does not use it and loads modules through its own query.
        /// </summary>
        private List<DevicePrintersTemplatesModules> TemplateModules { get; set; }

        /// <summary>
        /// Leaves StationId null, so this form suits only the methods that take their station id
        /// from the model.
        /// </summary>
        public PrinterService()
        {
            // Reads the whole module table into memory with no filter. The cost grows with the
            // number of templates, and it is paid on every construction.
            TemplateModules = DB.MySqlORM.DB.Select<DevicePrintersTemplatesModules>().ToList();
        }

        /// <summary>
        /// Sets the station id used by the station-bound methods, then loads the same module
        /// snapshot as the parameterless constructor.
        /// </summary>
        public PrinterService(string stationId)
        {
            // Assigned before the query so the id is present even if the module load below throws
            // out of the constructor.
            StationId = stationId;
            // Same full-table read as the parameterless constructor.
            TemplateModules = DB.MySqlORM.DB.Select<DevicePrintersTemplatesModules>().ToList();
        }
        /// <summary>
        /// Delegates entirely to a fresh TemplateService's InitTemplate and touches none of this
        /// instance's fields.
        /// </summary>
        public void InitReceipt()
        {
            var templateService=new TemplateService();
            templateService.InitTemplate();
        }

        /// <summary>
        /// 获取打印机所以最权实例
        /// </summary>
        /// <param name="_printer"></param>
        /// <returns></returns>
        public telviRo.melraViaPrinter.IuServePrinter GetPrinter(DevicePrinters _printer)
        {
            // Chooses the transport from ComType: 1 builds a UsbPrinter, 2 builds a NetPrinter,
            // and any other value returns null.
            telviRo.melraViaPrinter.IuServePrinter printer = null;

            // The two checks are independent ifs. Because one value cannot equal both 1 and 2, at
            // most one printer is ever constructed.
            if (_printer.ComType == 1) 
                printer = new telviRo.melraViaPrinter.UsbPrinter.UsbPrinter(_printer);
            // Network printers receive the same DevicePrinters record as USB printers, so
            // connection details come from that entity.
            if (_printer.ComType == 2) 
                printer = new telviRo.melraViaPrinter.NetPrinter.NetPrinter(_printer);
            // Callers use the result directly for SetCopy and PrintImage without a null check.
            return printer;
        }

        /// <summary>
        /// 获取USB打印机
        /// </summary>
        /// <param name="_printer"></param>
        /// <returns></returns>
        public telviRo.melraViaPrinter.IuServePrinter GetPrinter(string _printer)
        {
            // This overload ignores ComType and always builds a UsbPrinter from the given string.
            telviRo.melraViaPrinter.IuServePrinter printer=null;

            // The string goes straight to the UsbPrinter constructor. No DevicePrinters record or
            // template is involved.
            printer = new UsbPrinter(_printer);

            // Returns the USB instance; nothing here configures copies or templates.
            return printer;
        }        

        /// <summary>
        /// 美化Email打印
        /// </summary>
        /// <param name="orderModel"></param>
        /// <returns></returns>
        public OrderModel EmailReceipt(OrderModel orderModel)
        {
            // Everything from the station lookup to sending the email sits inside this try. Any
            // database, rendering or mail exception is logged by message only, and the model is
            // returned in whatever state it had reached.
            try
            {
                // Uses the instance StationId rather than a station carried in the order.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == StationId).ToOne();
                // A missing station stops the call early with Code 400; no email is produced.
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel; 
                } 
                // The printer is the station's ReceiptPrinter, and its Template navigation is
                // loaded in the same query so the null check below is meaningful.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // A station whose ReceiptPrinter points at no printer row ends here with Code 400.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                
                // Without a Template there are no modules to render from, so the call stops before
                // the order is recalculated.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }   

                //计算订单
                var orderService=new OrderService();
                // CalculateOrder returns the model that all later steps use, so fields set by the
                // caller survive only if CalculateOrder carries them over.
                orderModel = orderService.CalculateOrder(orderModel, 1);

                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();

                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // By this point the printer's Language setting has become a list of ints.
                // "1,abc,3" yields [1,0,3] because an unparsable entry becomes 0, and an empty
                // setting yields [0]. OrderCreditPrintData is then cleared so no credit data from
                // the caller reaches this render.
                orderModel.OrderCreditPrintData = null;
                // Keeps any ReceiptPrintData the caller already set and creates one only when it
                // is missing, so fields such as Preview or Copies are not reset.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                // The order id, converted to a string, becomes the barcode value.
                orderModel.ReceiptPrintData.OrderBarcode = orderModel.Order.Id.ToString();
                // Ensures Lotteries is a list, empty if necessary, before the model is rendered.
                if(orderModel.Order.Lotteries==null)orderModel.Order.Lotteries=new List<OrderLotteryModel>();
                // Collects the transactions that gave change back; it is filled in the loop below
                // and attached to ReceiptPrintData afterwards.
                List<Transactions> OrderChanges = new List<Transactions>();
                // Replaces any transactions the caller supplied with those stored for this order,
                // keeping only TransType 1 and Status 1 and loading each SignatureData. The loop
                // below enriches exactly this list.
                orderModel.Order.Transactions = DB.MySqlORM.DB.Select<Transactions>()
                    .Include(s => s.SignatureData)
                    .Where(t => t.OrderId == orderModel.Order.Id)
                    .Where(o=>o.TransType==1)
                    .Where(o=>o.Status==1)
                    .ToList();

                //计算应付款
                orderModel.Order.AmountDue = Math.Round(orderModel.Order.Total - orderModel.SaveTotal - orderModel.Order.TotalPaid, 2);

                //税率聚合
                if (ParameterCache.IsShowMultipleTax == 1
                    && orderModel != null
                    && orderModel.Order != null
                    && orderModel.Order.Items != null)
                {
                    // Built only when IsShowMultipleTax is 1. It totals tax per tax name across
                    // all items: two item taxes of 0.65 and 0.39 whose TaxId both resolve to a tax
                    // named "HST" give {"HST": 1.04}.
                    orderModel.Order.TaxGroup = new Dictionary<string, decimal>();

                    // Every item's taxes feed the same dictionary, so the totals cover the whole
                    // order.
                    foreach (var item in orderModel.Order.Items)
                    {
                        // Items without a tax list add nothing and do not stop the loop.
                        if (item.Taxes == null) continue;

                        foreach (var tax in item.Taxes)
                        {
                            // Looks the tax id up in the global tax cache. If the cache itself is
                            // null, the ?. yields null and the name falls back as for an unknown
                            // id.
                            var taxItem = Repository.GlobalCache.Tax.Taxes?
                                .FirstOrDefault(t => t.Id == tax.TaxId);
                            // Every tax id that is not in the cache is pooled under the single
                            // name "Default".
                            var taxName = taxItem != null ? taxItem.Name : "Default";

                            // Accumulates into an existing entry, so repeated names are summed
                            // rather than throwing on a duplicate Add.
                            if (orderModel.Order.TaxGroup.TryGetValue(taxName, out var taxValue))
                            {
                                // Writes the running sum back under the same name.
                                orderModel.Order.TaxGroup[taxName] = taxValue + tax.Tax;
                            }
                            else
                            {
                                // First occurrence of a name starts its total at this tax amount.
                                orderModel.Order.TaxGroup.Add(taxName, tax.Tax);
                            }
                        }
                    }
                }
                else
                {
                    // When multiple-tax display is off, TaxGroup is set to null rather than left
                    // empty.
                    orderModel.Order.TaxGroup = null;
                }

                // Just above, AmountDue becomes Total − SaveTotal − TotalPaid rounded to two
                // places: 20.00 − 1.50 − 10.00 = 8.50. Math.Round uses banker's rounding here, so
                // 2.345 becomes 2.34. The loop then enriches each loaded transaction in place.
                foreach (var transaction in orderModel.Order.Transactions)
                {
                    //脱密处理
                    transaction.Card = transaction.Card.GetLast(4);
                    // The Card field has just been replaced by GetLast(4). Any transaction with
                    // positive change is recorded for the change section.
                    if (transaction.Change > 0) OrderChanges.Add(transaction);

                    //礼品卡
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.GiftCard)
                    {
                        // Gift card tenders look up their gift card transaction row. If it is
                        // missing, continue skips every later step for this transaction, including
                        // the terminal response and LoyaltyPointsDetail.
                        var tDetail = DB.MySqlORM.DB.Select<GiftCardTransactions>().Where(t => t.TransId == transaction.Id).ToOne();
                        if(tDetail == null)
                        {
                            continue;
                        }
                        // Finds the card itself from the gift card transaction's CardId.
                        var gc = DB.MySqlORM.DB.Select<GiftcardLists>().Where(g => g.Id == tDetail.CardId).ToOne();
                        if (gc == null)
                        {
                            continue;
                        }
                        // Balance shows the card's credits as stored now, when the receipt is
                        // produced, not the value at the time of the payment.
                        transaction.Balance = gc.Credits;
                    }

                    //忠诚度积分 
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.Loyalty
                        || transaction.TenderType == (int)TransactionEnum.TenderType.Points
                        || transaction.TenderType == (int)TransactionEnum.TenderType.OrderComplete)
                    { 
                        // The order row serves only as a gate: when it is missing, the rest of
                        // this transaction's processing is skipped.
                        var order= DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == transaction.OrderId).ToOne();
                        if (order == null)
                        {
                            continue;
                        }
                        // Credits.Value is read directly, so a log row with null Credits throws
                        // and ends the whole method in the catch.
                        var creditdetail = DB.MySqlORM.DB.Select<LoyaltyCreditsLogs>().Where(t => t.TransId == transaction.Id).ToOne();
                        // Sets Balance from the credits log first.
                        if (creditdetail != null) transaction.Balance = creditdetail.Credits.Value;

                        var pointdetail = DB.MySqlORM.DB.Select<LoyaltyPointsLogs>().Where(t => t.TransId == transaction.Id).ToOne();
                        // If a points log also exists it overwrites Balance, so when both rows are
                        // present the points figure is what prints.
                        if (pointdetail != null) transaction.Balance = pointdetail.Point;
                    }

                    //处理银行卡终端交易返回信息
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.VisaMaster ||
                        transaction.TenderType == (int)TransactionEnum.TenderType.Debit)
                    {
                        // Only card and debit tenders with a stored response are parsed; malformed
                        // JSON makes the Newtonsoft call throw, which ends the method in the
                        // catch.
                        if (!string.IsNullOrEmpty(transaction.TransactionResponse))
                        {
                            var res = JsonConvert.DeserializeObject<Entity.Model.TerminalTransactionResponse>(transaction.TransactionResponse);
                            // The parsed terminal details sit on the transaction for the template
                            // to read.
                            transaction.TerminalTransactionDetail = res;
                        }
                    }
                    
                    if(transaction.TenderType == (int)TransactionEnum.TenderType.CreditCard)
                    {
                        // For CreditCard tenders the change amount is copied into Balance2, giving
                        // the template a second figure on that line.
                        transaction.Balance2 = transaction.Change;
                    }
                    
                    //处理LoyaltyPoints
                    var pDetail2 = DB.MySqlORM.DB.Select<LoyaltyPointsLogs>().Include(l => l.Customer).Where(l => l.TransId == transaction.Id).ToOne();
                    // The points log is fetched for every transaction whatever its tender,
                    // together with its Customer. Only a match is attached.
                    if (pDetail2 != null)
                    {
                        transaction.LoyaltyPointsDetail = pDetail2;
                    }
                }
                // Attached after the loop, so transactions skipped by continue still count here if
                // their change was recorded before the skip.
                orderModel.ReceiptPrintData.OrderChanges = OrderChanges;


                //美化Email
                if (
                    ParameterCache.PrintByStandardPrinter != null
                    && ParameterCache.PrintByStandardPrinter.Status == (int)StatusEnum.ConfigStatus.Yes
                    && ParameterCache.PrintByStandardPrinter.Value == "1"
                    )
                {
                    // When the standard-printer setting is on (config status Yes and value "1"),
                    // the fully populated model is returned and no image is rendered or emailed.
                    return orderModel;
                } 
                // Picks the module whose Key is the Receipt enum value as a string. If none
                // matches, _template is null and reading Module below throws into the catch.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.Receipt).ToString())
                    .FirstOrDefault();

                // The service renders from this model, so every field set above becomes visible to
                // the template.
                var templateService = new TemplateService(orderModel);
                 
                // Page size is set before the template, matching the order used throughout this
                // class.
                templateService.SetPageSize(_printer.PaperSize);
                
                // The module text is what gets rendered.
                templateService.SetTemplate(_template.Module);
                // The receipt becomes a Bitmap instead of being sent to a printer.
                Bitmap _image = templateService.CreateImage();

                // Mail is sent through EmailUtil; SMTP settings come from that class, not from
                // here.
                var emailUtil = new EmailUtil();
                // The customer's name and email address, the store name and the rendered bitmap go
                // into one call. A null Customer throws here and ends in the catch with nothing
                // sent.
                emailUtil.SmtpForEmail(orderModel.Order.Customer.Name, orderModel.Order.Customer.Email,
                     StoreCache.StoreInformation.Name , "Receipt", _image, "Receipt");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the model still comes back with whatever
                // fields were filled before the failure.
                LogRecorder.WriteLog(ex.Message);
            }
            // Returned after a successful send and after a caught failure alike, so Code is not a
            // reliable success flag here.
            return orderModel;

        }

        /// <summary>
        /// 打印收据
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintReceipt(OrderModel orderModel)
        {
            // Same overall flow as EmailReceipt, but it ends in a preview or a physical print. Any
            // exception is logged by message and the partly filled model is returned.
            try
            {
                // The station comes from the instance StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel; 
                } 
                // Uses the station's receipt printer, with its Template loaded in the same query.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 here means the station exists but its receipt printer row does not.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                
                // A printer with no template cannot render, so the call stops before
                // recalculation.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }  

                //计算订单
                var orderService=new OrderService();
                // The recalculated model replaces the argument; everything below works on the
                // returned instance.
                orderModel = orderService.CalculateOrder(orderModel, 1);

                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();


                //税率聚合
                if (ParameterCache.IsShowMultipleTax == 1
                    && orderModel != null
                    && orderModel.Order != null
                    && orderModel.Order.Items != null)
                {
                    // Same per-name tax totals as in EmailReceipt, built here before the language
                    // list rather than after the transactions.
                    orderModel.Order.TaxGroup = new Dictionary<string, decimal>();

                    // Runs over all order items, so the totals cover the whole order.
                    foreach (var item in orderModel.Order.Items)
                    {
                        // Skips items with no tax list.
                        if (item.Taxes == null) continue;

                        foreach (var tax in item.Taxes)
                        {
                            // Looks each TaxId up in the global cache; a null cache is treated
                            // like an unknown id.
                            var taxItem = Repository.GlobalCache.Tax.Taxes?
                                .FirstOrDefault(t => t.Id == tax.TaxId);
                            // Any unmatched tax id is pooled under "Default".
                            var taxName = taxItem != null ? taxItem.Name : "Default";

                            // An existing name is summed, so no duplicate-key Add can occur.
                            if (orderModel.Order.TaxGroup.TryGetValue(taxName, out var taxValue))
                            {
                                // Stores the running total back under the same name.
                                orderModel.Order.TaxGroup[taxName] = taxValue + tax.Tax;
                            }
                            else
                            {
                                // A new name starts with this tax amount.
                                orderModel.Order.TaxGroup.Add(taxName, tax.Tax);
                            }
                        }
                    }
                }
                else
                {
                    // TaxGroup is null whenever multiple-tax display is off.
                    orderModel.Order.TaxGroup = null;
                }
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // OrderCreditPrintData is cleared so no credit data from the caller appears on a
                // sale receipt.
                orderModel.OrderCreditPrintData = null;
                // Creates ReceiptPrintData only when it is missing, keeping caller-set fields such
                // as Copies.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                // Assigns the order Id directly, unlike EmailReceipt, which calls ToString on it.
                orderModel.ReceiptPrintData.OrderBarcode = orderModel.Order.Id;
                // The template always receives a Lotteries list, empty if necessary.
                if(orderModel.Order.Lotteries==null)orderModel.Order.Lotteries=new List<OrderLotteryModel>();
                // Holds transactions with positive change for the receipt's change section.
                List<Transactions> OrderChanges = new List<Transactions>();
                // Loads this order's TransType 1, Status 1 transactions, including their Tips
                // collection and SignatureData. The Tips are what distinguish this query from
                // EmailReceipt's.
                orderModel.Order.Transactions = DB.MySqlORM.DB.Select<Transactions>()
                    .IncludeMany(t=>t.Tips)
                    .Include(s => s.SignatureData)
                    .Where(t => t.OrderId == orderModel.Order.Id)
                    .Where(o=>o.TransType==1)
                    .Where(o=>o.Status==1)
                    .ToList();

                //计算应付款
                orderModel.Order.AmountDue = Math.Round(orderModel.Order.Total - orderModel.SaveTotal - orderModel.Order.TotalPaid, 2);

                // Just above, AmountDue is Total − SaveTotal − TotalPaid rounded to two places
                // (30.00 − 0 − 25.00 = 5.00). The loop below enriches each loaded transaction in
                // place.
                foreach (var transaction in orderModel.Order.Transactions)
                {
                    //脱密处理
                    transaction.Card = transaction.Card.GetLast(4);
                    // The card field was just replaced by GetLast(4). Transactions that returned
                    // change are collected.
                    if (transaction.Change > 0) OrderChanges.Add(transaction);

                    //礼品卡
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.GiftCard)
                    {
                        // A missing gift card transaction row skips the rest of this transaction's
                        // steps.
                        var tDetail = DB.MySqlORM.DB.Select<GiftCardTransactions>().Where(t => t.TransId == transaction.Id).ToOne();
                        if(tDetail == null)
                        {
                            continue;
                        }
                        // Resolves the card record from the gift card transaction's CardId.
                        var gc = DB.MySqlORM.DB.Select<GiftcardLists>().Where(g => g.Id == tDetail.CardId).ToOne();
                        // A missing card also skips the later steps for this transaction.
                        if (gc == null)
                        {
                            continue;
                        }
                        // Shows the card's credits as they stand now.
                        transaction.Balance = gc.Credits;
                    }

                    //忠诚度积分
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.Loyalty
                        || transaction.TenderType == (int)TransactionEnum.TenderType.OrderComplete)
                    {
                        // Unlike EmailReceipt, only Loyalty and OrderComplete tenders enter here;
                        // the order row acts purely as an existence gate.
                        var order= DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == transaction.OrderId).ToOne();
                        if (order == null)
                        {
                            continue;
                        }
                        // A credits log sets Balance first.
                        var creditdetail = DB.MySqlORM.DB.Select<LoyaltyCreditsLogs>().Where(t => t.TransId == transaction.Id).ToOne();
                        // Reading Credits.Value throws when the column is null, ending the method
                        // in the catch.
                        if (creditdetail != null) transaction.Balance = creditdetail.Credits.Value;

                        // A points log, when present, then overwrites Balance.
                        var pointdetail = DB.MySqlORM.DB.Select<LoyaltyPointsLogs>().Where(t => t.TransId == transaction.Id).ToOne();
                        // So when both logs exist, the points value is the one that prints.
                        if (pointdetail != null) transaction.Balance = pointdetail.Point;
                    }

                    //处理银行卡终端交易返回信息
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.VisaMaster ||
                        transaction.TenderType == (int)TransactionEnum.TenderType.Debit)
                    {
                        // Card and debit tenders with a stored response get it parsed with
                        // Newtonsoft; bad JSON aborts the whole receipt.
                        if (!string.IsNullOrEmpty(transaction.TransactionResponse))
                        {
                            // Parsed into the entity-level TerminalTransactionResponse type.
                            var res = JsonConvert.DeserializeObject<Entity.Model.TerminalTransactionResponse>(transaction.TransactionResponse);
                            // Attaches the parsed terminal details to this transaction for the
                            // template.
                            transaction.TerminalTransactionDetail = res;
                        }
                    }

                    if (transaction.TenderType == (int)TransactionEnum.TenderType.CreditCard)
                    {
                        // Change is repeated as Balance2 for CreditCard tenders.
                        transaction.Balance2 = transaction.Change;
                    }
                    // Pippq tenders show the customer's current Points as Balance and Credits as
                    // Balance2, read through the order's CustomerId.
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.Pippq)
                    {
                        // The order row supplies the CustomerId.
                        var order = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == transaction.OrderId).ToOne();
                        // A missing order skips this transaction's later steps.
                        if (order == null)
                        {
                            continue;
                        }
                        // The customer row is read fresh, so the balances reflect the time of
                        // printing.
                        var customer = DB.MySqlORM.DB.Select<LoyaltyCustomers>().Where(t => t.Id == order.CustomerId).ToOne();
                        // A missing customer also skips the later steps.
                        if (customer == null)
                        {
                            continue;
                        }
                        // Points become Balance.
                        transaction.Balance = customer.Points;
                        // Credits become Balance2.
                        transaction.Balance2 = customer.Credits;
                    }

                    //处理LoyaltyPoints
                    var pDetail2 = DB.MySqlORM.DB.Select<LoyaltyPointsLogs>().Include(l => l.Customer).Where(l => l.TransId == transaction.Id).ToOne();
                    // Attaches the points log with its Customer when one is linked to this
                    // transaction, for any tender type.
                    if (pDetail2 != null)
                    {
                        transaction.LoyaltyPointsDetail = pDetail2;
                    }
                }
                // Change transactions are attached once, after every transaction has been visited.
                orderModel.ReceiptPrintData.OrderChanges = OrderChanges;


                //标准打印
                if (
                    ParameterCache.PrintByStandardPrinter != null
                    && ParameterCache.PrintByStandardPrinter.Status == (int)StatusEnum.ConfigStatus.Yes
                    && ParameterCache.PrintByStandardPrinter.Value == "1"
                    )
                {
                    // With the standard-printer setting on, the method returns the populated model
                    // without rendering, previewing or printing.
                    return orderModel;
                } 
                // The Receipt key selects the module; a missing module makes the Module access
                // below throw into the catch.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.Receipt).ToString())
                    .FirstOrDefault();

  
                // The service keeps this model, so later changes to it before CreateImage also
                // show up.
                var templateService = new TemplateService(orderModel);
                
                // An empty Misc gives default settings; otherwise the JSON is deserialized. The
                // literal text "null" deserializes to null, and SetMisc is then skipped.
                DevicePrinterMiscModel? devicePrinterMiscModel = string.IsNullOrEmpty(_printer?.Misc)
                    ? new DevicePrinterMiscModel()
                    : JsonConvert.DeserializeObject<DevicePrinterMiscModel>(_printer.Misc);
                
                // Misc is applied before page size and template, so those later calls see it.
                if (devicePrinterMiscModel != null)templateService.SetMisc(devicePrinterMiscModel);
                
                // Page size comes from the printer record.
                templateService.SetPageSize(_printer.PaperSize); 
                
                // The template is set last, just before rendering.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers never reach the hardware: the image is returned as Base64 on
                // ReceiptPrintData.Preview.
                if (_printer.IsPreview == 1)
                {
                    // Renders the same template to a Base64 string instead of a Bitmap.
                    string res = templateService.CreateImageToBase64();
                    // The Preview field is where the Base64 image is placed.
                    if (orderModel.ReceiptPrintData != null) orderModel.ReceiptPrintData.Preview = res;
                    // Returns before GetPrinter, so no device is opened.
                    return orderModel;
                }
                
                // Chooses USB or network from ComType; any other value yields null, and the next
                // call then throws into the catch.
                var telviRo = GetPrinter(_printer);
                
                // The copy count comes from the template module, not from the printer or the
                // order.
                telviRo.SetCopy(_template.Copy); 

                // A fresh image is rendered here; the preview path above is not reused.
                telviRo.PrintImage(templateService.CreateImage());
                
                // The cut is requested after the image.
                telviRo.FullPaperCut();
                                
                // Print comes last, after the copy count, image and cut.
                telviRo.Print();
            }
            catch (Exception ex)
            {
                // Only the message is logged; the model is still returned.
                LogRecorder.WriteLog(ex.Message);
            }
            // Reached after printing, after a preview branch not taken, or after a caught
            // exception.
            return orderModel;
        }

        /// <summary>
        /// 合并支付收据
        /// </summary>
        /// <param name="orderModels"></param>
        /// <returns></returns>
        public OrderModel PrintMergePayReceipt(OrderMergeModel orderModels)
        {
            // A new model is returned to the caller, while rendering uses the incoming
            // orderModels. This model carries only status, store information, the language list
            // and any preview.
            OrderModel orderModel = new OrderModel();
            // Exceptions inside are logged and this fresh model is returned.
            try
            {
                // The station comes from the instance StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == StationId).ToOne();
                // A missing station yields Code 400 on the fresh model.
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }
                // Uses the station's receipt printer with its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the receipt printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }

                // Code 400 when the printer has no template.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }

                //计算订单
                var orderService = new OrderService();

                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();


                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };

                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // Cleared on the fresh model, which is the one returned.
                orderModel.OrderCreditPrintData = null;
                // The fresh model gets a ReceiptPrintData so a preview can be placed on it.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                //标准打印
                if (
                    ParameterCache.PrintByStandardPrinter != null
                    && ParameterCache.PrintByStandardPrinter.Status == (int)StatusEnum.ConfigStatus.Yes
                    && ParameterCache.PrintByStandardPrinter.Value == "1"
                    )
                {
                    // The standard-printer setting returns before anything is rendered.
                    return orderModel;
                }
                // The MergePay key selects the merged-payment module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.MergePay).ToString())
                    .FirstOrDefault();


                // Store information is also set on orderModels, because that object, not
                // orderModel, is what the template reads. The language list set above stays on
                // orderModel only.
                orderModels.StoreInformation = StoreCache.StoreInformation;

                // Built from the merge model, so the single-order fields filled above do not take
                // part in rendering.
                var templateService = new TemplateService(orderModels);

                // Misc settings come from the printer JSON, with defaults when it is empty.
                DevicePrinterMiscModel? devicePrinterMiscModel = string.IsNullOrEmpty(_printer?.Misc)
                    ? new DevicePrinterMiscModel()
                    : JsonConvert.DeserializeObject<DevicePrinterMiscModel>(_printer.Misc);
                // Skipped when the JSON deserializes to null.
                if (devicePrinterMiscModel != null) templateService.SetMisc(devicePrinterMiscModel);

                // Page size is applied before the template.
                templateService.SetPageSize(_printer.PaperSize);

                // Loads the MergePay module text.
                templateService.SetTemplate(_template.Module);

                // Preview printers return the image as Base64 instead of printing.
                if (_printer.IsPreview == 1)
                {
                    // Renders the merge model to Base64.
                    string res = templateService.CreateImageToBase64();
                    // The preview lands on the returned model's ReceiptPrintData, not on
                    // orderModels.
                    if (orderModel.ReceiptPrintData != null) orderModel.ReceiptPrintData.Preview = res;
                    // Returns without touching a printer.
                    return orderModel;
                }

                // Same USB or network choice by ComType.
                var telviRo = GetPrinter(_printer);

                // Copies come from the MergePay module.
                telviRo.SetCopy(_template.Copy);

                // Renders the merge model to a Bitmap for the printer.
                telviRo.PrintImage(templateService.CreateImage());

                // The cut follows the image.
                telviRo.FullPaperCut();

                // Print comes after the image and cut.
                telviRo.Print();
            }
            catch (Exception ex)
            {
                // Only the message is logged.
                LogRecorder.WriteLog(ex.Message);
            }
            // The caller receives the fresh model, never orderModels.
            return orderModel;
        }

        /// <summary>
        /// 打印厨房收据 
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintKitchen(OrderModel orderModel)
        {
            // Prints one kitchen ticket per kitchen printer that has at least one of the order's
            // items mapped to it. A failure part way leaves earlier printers already printed.
            try
            {
                // The station comes from the instance StationId and supplies only its name to the
                // ticket.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }
                
                // The station name and the current time are written into the order for the
                // template.
                orderModel.Order.StationName = station.Name;
                // The time is taken once, so every kitchen ticket from this call shows the same
                // moment.
                orderModel.CurrentDateTime = DateTime.Now;
                
                // Loads every printer of the KitchenPrinter type with its template modules through
                // IncludeMany, instead of using the cached TemplateModules.
                var printerList = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Type == (int)PrinterEnum.PrinterType.KitchenPrinter)
                    .Include(p => p.Template)
                    .IncludeMany(p => p.Template.TemplateModules)
                    .ToList();

                // Reads every item-to-printer mapping once; the filtering per printer happens in
                // memory below.
                var tempList = DB.MySqlORM.DB.Select<MenuItemToPrinters>().ToList();

                // The same orderModel is reused for every printer, and each pass overwrites its
                // language list and item mappings.
                foreach (var _printer in printerList)
                {
                    // A kitchen printer without a template ends the whole call, so printers later
                    // in the list are not processed.
                    if (_printer.Template == null)
                    {
                        orderModel.Code = 400;
                        orderModel.Message = "Printer Template Not Found!";
                        return orderModel;
                    }
                    
                    //加载语言字典
                    orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                    {
                        Dictionary = LanguageCache.TemplateDictionary,
                        Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                    };
                
                    //打印收据
                    orderModel.StoreInformation = StoreCache.StoreInformation;
                    // The language list built just above belongs to this printer and replaces the
                    // previous printer's. ReceiptPrintData is created only if missing.
                    orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                    // The order id, converted to a string, is the barcode on every kitchen ticket.
                    orderModel.ReceiptPrintData.OrderBarcode = orderModel.Order.Id.ToString();
                    // Lotteries is set to an empty list when missing.
                    if (orderModel.Order.Lotteries == null) orderModel.Order.Lotteries = new List<OrderLotteryModel>();
                    
                    //判断按厨房打印机逻辑,订单是否有需要打印的项目
                    var haveItem = false;
                    // Each item's Printers list is rebuilt for the current printer, so after the
                    // loop it describes only this printer's assignments.
                    foreach (var item in orderModel.Order.Items)
                    {
                        // Keeps only mappings for this item and this printer. With item A mapped
                        // to printer P1 and item B to P2, while handling P1 A gets one mapping and
                        // B gets none.
                        item.Printers = tempList.Where(i => i.ItemId == item.ItemId).Where(i=>i.PrinterId==_printer.Id).ToList();
                        // One mapped item is enough to make this printer print.
                        if (item.Printers!=null && item.Printers.Any()) haveItem = true;
                    }
                    // A printer with no mapped items is skipped without rendering.
                    if (!haveItem) continue;
                    
                    // Selects the Kitchen module from this printer's own loaded modules.
                    var _template = _printer.Template.TemplateModules
                        .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.Kitchen).ToString())
                        .FirstOrDefault();
                    
                    // A new service per printer, built on the model just adjusted for that
                    // printer.
                    var templateService = new TemplateService(orderModel);

                    // The kitchen path also hands the printer record to the template service,
                    // which no other method here does.
                    templateService.SetPrinter(_printer);

                    // Page size comes from this kitchen printer.
                    templateService.SetPageSize(_printer.PaperSize);
                
                    // The Kitchen module is set last before rendering.
                    templateService.SetTemplate(_template.Module);
                
                    // A preview kitchen printer returns the first qualifying printer's image, so
                    // later kitchen printers are neither rendered nor printed.
                    if (_printer.IsPreview == 1)
                    {
                        string res = templateService.CreateImageToBase64();
                        if (orderModel.ReceiptPrintData != null) orderModel.ReceiptPrintData.Preview = res;
                        return orderModel;
                    }
                
                    // Each qualifying kitchen printer gets its own USB or network object.
                    var telviRo = GetPrinter(_printer);
                
                    // The copy count comes from the Kitchen module.
                    telviRo.SetCopy(_template.Copy); 

                    // Renders and sends this printer's ticket.
                    telviRo.PrintImage(templateService.CreateImage());
                
                    // A cut follows each ticket.
                    telviRo.FullPaperCut();
                    
                    // Print is called once per qualifying printer.
                    telviRo.Print();
                    
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, after any earlier printers have already printed.
                LogRecorder.WriteLog(ex.Message);
            }
            
            // Returned after the loop, after an early exit or after a caught exception.
            return orderModel;
            
        }
        
        /// <summary>
        /// 打印刷卡收据
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintCreditPayReceipt(OrderModel orderModel)
        {
            // Prints a card-payment slip. Every exception is swallowed by the empty catch below
            // without logging.
            try
            {
                // The station comes from the order's StationId, not from the instance property.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses that station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the receipt printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the printer has no template.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                // When the current transaction carries a terminal response, it is parsed into the
                // model-level TerminalTransactionResponseModel and exposed on
                // orderModel.TransactionResponse.
                if (orderModel.OrderTransaction!=null && !string.IsNullOrEmpty(orderModel.OrderTransaction.TransactionResponse))
                {
                    // Parsed through the project's SerializeData helper rather than Newtonsoft
                    // directly.
                    var response = telviRo.Common.Helper.SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(orderModel.OrderTransaction.TransactionResponse);
                    // The parsed response is set on the model, not on the transaction.
                    orderModel.TransactionResponse = response;
                }

                // Store details come from the global store cache.
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // The template always receives an Items list, empty if none was supplied.
                if(orderModel.Order.Items==null) orderModel.Order.Items = new List<OrderItemModel>();
                // Lotteries also gets an empty list when missing.
                if(orderModel.Order.Lotteries==null) orderModel.Order.Lotteries = new List<OrderLotteryModel>();
                // Transactions is left as supplied, and only normalized when present.
                if (orderModel.Order.Transactions != null) {
                    foreach (var trans in orderModel.Order.Transactions)
                    {
                        // Amounts are made positive on the caller's own transaction objects: an
                        // ApproveAmount of −25.00 prints as 25.00 and stays 25.00 afterwards.
                        trans.ApproveAmount = Math.Abs(trans.ApproveAmount);
                        // Amount gets the same sign removal.
                        trans.Amount = Math.Abs(trans.Amount);
                    }
                }
                
                // Selects the CreditCardPay module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.CreditCardPay).ToString())
                    .FirstOrDefault();

                // Renders the model with the terminal response and normalized amounts.
                var templateService = new TemplateService(orderModel);
                // Page size comes from the receipt printer.
                templateService.SetPageSize(_printer.PaperSize); 
                templateService.SetPageSize(_printer.PaperSize);
                // The template is set after the page size.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return the Base64 image instead of printing.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // ReceiptPrintData was created above when missing, so no guard is needed here.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without opening a printer.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var printer = GetPrinter(_printer);
                // Copies come from the module.
                printer.SetCopy(_template.Copy);
                // Renders and sends the image.
                printer.PrintImage(templateService.CreateImage());
                // The cut follows the image.
                printer.FullPaperCut();
                // Print runs last.
                printer.Print();
            }
            catch
            {
            }
            // Because the catch above is empty, a failure leaves no trace, and Code is set only by
            // the three lookup failures.
            return orderModel;
        }

        /// <summary>
        /// 打印刷卡收据-签名
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintCreditCardReceipt(OrderModel orderModel)
        {
            // Prints the card slip that carries a signature. Any exception is discarded by the
            // empty catch.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the printer has no template.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Loads the signature by the transaction's SignatureId and replaces any
                // SignatureData already on it; a missing row leaves it null.
                if(orderModel.OrderTransaction!=null)
                {
                    // This is the only method that loads the signature for a single
                    // OrderTransaction rather than through a query over the order's transactions.
                    orderModel.OrderTransaction.SignatureData = DB.MySqlORM.DB.Select<TransactionSignatures>().Where(t => t.Id == orderModel.OrderTransaction.SignatureId).ToOne();
                }

                // The terminal response, when present, is parsed into TransactionResponse for the
                // template.
                if (orderModel.OrderTransaction!=null && !string.IsNullOrEmpty(orderModel.OrderTransaction.TransactionResponse))
                {
                    // Parsed with the SerializeData helper.
                    var response = telviRo.Common.Helper.SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(orderModel.OrderTransaction.TransactionResponse);
                    // Exposed on the model rather than on the transaction.
                    orderModel.TransactionResponse = response;
                }

                // Store information is set last before rendering.
                orderModel.StoreInformation = StoreCache.StoreInformation;
                
                // Selects the CreditCardReceipt module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.CreditCardReceipt).ToString())
                    .FirstOrDefault();

              
                // Built after the signature and terminal data are attached.
                var templateService = new TemplateService(orderModel);
             
                // Page size from the receipt printer.
                templateService.SetPageSize(_printer.PaperSize);
 
                // The template follows the page size.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 instead of printing.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // ReceiptPrintData is known to exist here.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns before any device is opened.
                    return orderModel;
                }
          
                // USB or network chosen by ComType.
                var printer = GetPrinter(_printer);
           
                // Copies come from the module.
                printer.SetCopy(_template.Copy);

                // Sends the rendered signature slip.
                printer.PrintImage(templateService.CreateImage());

                // The cut follows the image.
                printer.FullPaperCut();

                // Print comes last.
                printer.Print();
            }
            catch
            {
            }
            // Returned whether printing succeeded, was previewed or failed silently.
            return orderModel;
        }

        /// <summary>
        /// 打印作废收据
        /// </summary>
        public OrderModel PrintVoidReceipt(OrderModel  orderModel)
        {
            // Prints a void receipt with every stored transaction of the order and current
            // balances. Exceptions are swallowed by the empty catch.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only if absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                // The barcode is the order id as a string.
                orderModel.ReceiptPrintData.OrderBarcode = orderModel.Order.Id.ToString();
                //处理交易记录
                orderModel.Order.Transactions = DB.MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == orderModel.Order.Id).ToList();

                // The list loaded just above has every transaction of the order, with no TransType
                // or Status filter, and its cards are not passed through GetLast, unlike
                // PrintReceipt.
                foreach (var transaction in orderModel.Order.Transactions)
                {
                    //礼品卡
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.GiftCard)
                    {
                        // Gift card tenders need their gift card transaction row; if it is
                        // missing, the remaining steps for this transaction are skipped.
                        var tDetail = DB.MySqlORM.DB.Select<GiftCardTransactions>().Where(t => t.TransId == transaction.Id).ToOne();
                        if(tDetail == null)
                        {
                            continue;
                        }
                        // Resolves the card from CardId.
                        var gc = DB.MySqlORM.DB.Select<GiftcardLists>().Where(g => g.Id == tDetail.CardId).ToOne();
                        // A missing card skips the rest of this transaction.
                        if (gc == null)
                        {
                            continue;
                        }
                        // Balance shows the card's current credits.
                        transaction.Balance = gc.Credits;
                    }


                    //忠诚度
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.Loyalty)
                    {
                        // Loyalty tenders read the customer through the order's CustomerId; a
                        // missing order or customer skips the rest of this transaction.
                        var order = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == transaction.OrderId).ToOne();
                        if (order == null)
                        {
                            continue;
                        }
                        // The customer row supplies live balances.
                        var customer = DB.MySqlORM.DB.Select<LoyaltyCustomers>().Where(t => t.Id == order.CustomerId).ToOne();
                        // A missing customer skips later steps, including the points and credits
                        // logs.
                        if (customer == null)
                        {
                            continue;
                        }
                        // Current points become Balance.
                        transaction.Balance = customer.Points;
                        // Current credits become Balance2.
                        transaction.Balance2 = customer.Credits;
                    }
                    // Pippq tenders get the same customer balances as Loyalty tenders.
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.Pippq)
                    {
                        // Reads the order to find its customer.
                        var order = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == transaction.OrderId).ToOne();
                        // A missing order skips the rest of this transaction.
                        if (order == null)
                        {
                            continue;
                        }
                        // Loads the customer by CustomerId.
                        var customer = DB.MySqlORM.DB.Select<LoyaltyCustomers>().Where(t => t.Id == order.CustomerId).ToOne();
                        // A missing customer skips the rest.
                        if (customer == null)
                        {
                            continue;
                        }
                        // Points are shown as Balance.
                        transaction.Balance = customer.Points;
                        // Credits are shown as Balance2.
                        transaction.Balance2 = customer.Credits;
                    }

                    //处理银行卡终端交易返回信息
                    if (transaction.TenderType == (int)TransactionEnum.TenderType.VisaMaster ||
                        transaction.TenderType == (int)TransactionEnum.TenderType.Debit)
                    {
                        // Card and debit responses are parsed with Newtonsoft; bad JSON ends the
                        // method in the silent catch.
                        if (!string.IsNullOrEmpty(transaction.TransactionResponse))
                        {
                            // Parsed into the entity-level response type.
                            var res = JsonConvert.DeserializeObject<Entity.Model.TerminalTransactionResponse>(transaction.TransactionResponse);
                            // Attaches the parsed details to the transaction.
                            transaction.TerminalTransactionDetail = res;
                        }
                    }
                    
                    //处理LoyaltyPoints
                    var pDetail2 = DB.MySqlORM.DB.Select<LoyaltyPointsLogs>().Include(l => l.Customer).Where(l => l.TransId == transaction.Id).ToOne();
                    // A points log with its Customer is attached when one exists for this
                    // transaction.
                    if (pDetail2 != null)
                    {
                        // Stored as LoyaltyPointsDetail for the template.
                        transaction.LoyaltyPointsDetail = pDetail2;
                    }

                    //处理LoyaltyCredits
                    var cDetail2 = DB.MySqlORM.DB.Select<LoyaltyCreditsLogs>().Include(l => l.Customer).Where(l => l.TransId == transaction.Id).ToOne();
                    // The credits log with its Customer is attached the same way; PrintVoidReceipt
                    // is the only method here that loads it.
                    if (cDetail2 != null)
                    {
                        // Stored as LoyaltyCreditsDetail.
                        transaction.LoyaltyCreditsDetail = cDetail2;
                    }
                }

                // The transaction being voided gets a printable tender name.
                if (orderModel.OrderTransaction!=null)
                {
                    // Casting the int to the enum and calling ToString gives the member name. An
                    // undefined value gives the number as text, for example "42".
                    orderModel.OrderTransaction.TenderName = ((TransactionEnum.TenderType)orderModel.OrderTransaction.TenderType).ToString();
                    // A TerminalTenderType that is set and not −1 replaces that name with the
                    // terminal tender type's name.
                    if(orderModel.OrderTransaction.TerminalTenderType!=null && (int)orderModel.OrderTransaction.TerminalTenderType != -1)
                    {
                        // Same enum-to-name conversion, using TerminalTenderTypeName.
                        orderModel.OrderTransaction.TenderName = ((TransactionEnum.TerminalTenderTypeName)orderModel.OrderTransaction.TerminalTenderType).ToString();
                    }
                }

                // Selects the VoidReceipt module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.VoidReceipt).ToString())
                    .FirstOrDefault();
         
                // Renders the model with every transaction enriched above.
                var templateService = new TemplateService(orderModel);
          
                // Page size from the receipt printer.
                templateService.SetPageSize(_printer.PaperSize);
       
                // The template follows the page size.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 instead of printing.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // The preview goes onto ReceiptPrintData.
                    if (orderModel.ReceiptPrintData != null) orderModel.ReceiptPrintData.Preview = res;
                    // Returns without opening a printer.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);
           
                // Copies come from the VoidReceipt module.
                telviRo.SetCopy(_template.Copy);

                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());

                // The cut follows.
                telviRo.FullPaperCut();

                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned after success, preview or a swallowed failure.
            return orderModel;
        }

        /// <summary>
        /// 打印礼品卡小条
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintGiftCardReceipt(OrderModel orderModel)
        {
            // Prints a gift card issue slip from the model as supplied; no extra data is loaded.
            // Exceptions are dropped by the empty catch.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only if absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Selects the GiftCardIssueReceipt module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.GiftCardIssueReceipt).ToString())
                    .FirstOrDefault();
           
                // Renders the caller's model plus store and language data.
                var templateService = new TemplateService(orderModel);
           
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
            
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // The preview is stored on ReceiptPrintData.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
            
                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);
                
                // Copies come from the module.
                telviRo.SetCopy(_template.Copy);

                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());

                // The cut follows.
                telviRo.FullPaperCut();

                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned on every path, including a silent failure.
            return orderModel;
        }

        /// <summary>
        /// 打印电子卡收据
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintEbtBalanceReceipt(OrderModel  orderModel)
        {
            // Prints an EBT balance slip, adding only the parsed terminal response to the caller's
            // model. Exceptions are dropped by the empty catch.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                // A stored terminal response is parsed into TransactionResponse.
                if (orderModel.OrderTransaction!=null && !string.IsNullOrEmpty(orderModel.OrderTransaction.TransactionResponse))
                {
                    // Uses the SerializeData helper.
                    var response = telviRo.Common.Helper.SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(orderModel.OrderTransaction.TransactionResponse);
                    // Exposed on the model for the template.
                    orderModel.TransactionResponse = response;
                }

                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                // Selects the EbtBalance module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.EbtBalance).ToString())
                    .FirstOrDefault();

                // Builds the renderer on the prepared model.
                var templateService = new TemplateService(orderModel);

                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);

                // Then the template.
                templateService.SetTemplate(_template.Module);

                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored on ReceiptPrintData.Preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }

                // USB or network by ComType.
                var printer = GetPrinter(_printer);

                // Copies from the module.
                printer.SetCopy(_template.Copy);

                // Renders and sends the image.
                printer.PrintImage(templateService.CreateImage());

                // The cut follows.
                printer.FullPaperCut();

                // Print comes last.
                printer.Print();
            }
            catch
            {
            }
            // Returned after success, preview or a silent failure.
            return orderModel;
        }

        /// <summary>
        /// 打印关店收据
        /// </summary>
        public OrderModel PrintCloseShiftReceipt(OrderModel  orderModel)
        {
            try
            {
                // Prints the close-shift report from the model as supplied. Any exception is
                // swallowed.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                // Selects the CloseShiftReceipt module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.CloseShiftReceipt).ToString())
                    .FirstOrDefault();
                
                // Renders the caller's model with store and language data.
                var templateService = new TemplateService(orderModel);
                
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);

                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }

                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);

                // Copies from the module.
                telviRo.SetCopy(_template.Copy);

                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());

                // The cut follows.
                telviRo.FullPaperCut();

                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned on every path.
            return orderModel;
        }

        /// <summary>
        /// 打印打卡收据
        /// </summary>
        public OrderModel PrintTimeClockReceipt(OrderModel  orderModel)
        {
            try
            {
                // Prints a time clock slip, with the station taken from the model's order.
                // Exceptions are swallowed.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                // Selects the TimeClockReceipt module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.TimeClockReceipt).ToString())
                    .FirstOrDefault();
                
                // Builds the renderer on the caller's model.
                var templateService = new TemplateService(orderModel);
                // Page size from the receipt printer.
                templateService.SetPageSize(_printer.PaperSize);

                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }

                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);

                // Copies from the module.
                telviRo.SetCopy(_template.Copy);

                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());

                // The cut follows.
                telviRo.FullPaperCut();

                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned on every path.
            return orderModel;
        }

        /// <summary>
        /// 打印支出收据
        /// </summary>
        public OrderModel PrintCashPayoutReceipt(OrderModel  orderModel)
        {
            // Prints a cash payout slip from the supplied model. Exceptions are swallowed.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Payouts are rendered with the CashDrop module key.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.CashDrop).ToString())
                    .FirstOrDefault();
                
                // Builds the renderer on the caller's model.
                var templateService = new TemplateService(orderModel);
                
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
                
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);
                
                // Copies from the CashDrop module.
                telviRo.SetCopy(_template.Copy);
                
                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());
                
                // The cut follows.
                telviRo.FullPaperCut();
                
                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned on every path.
            return orderModel;
        }

        /// <summary>
        /// 安全打印
        /// </summary>
        public OrderModel PrintSafeDropReceipt(OrderModel  orderModel)
        {
            // Prints a safe drop slip from the supplied model. Exceptions are swallowed.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Selects the SafeDrop module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.SafeDrop).ToString())
                    .FirstOrDefault();
                
                // Builds the renderer on the caller's model.
                var templateService = new TemplateService(orderModel);
                
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
                
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);
                
                // Copies from the SafeDrop module.
                telviRo.SetCopy(_template.Copy);
                
                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());
                
                // The cut follows.
                telviRo.FullPaperCut();
                
                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned on every path.
            return orderModel;
        }
        
        /// <summary>
        /// 打印彩票出
        /// </summary>
        public OrderModel PrintLotteryOutReceipt(OrderModel  orderModel)
        {
            // Prints a lottery payout slip stamped with the current time. Exceptions are
            // swallowed.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //打印收据
                orderModel.CurrentDateTime = DateTime.Now;
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                // CurrentDateTime was set just above, so the slip shows when it was printed. Store
                // information follows.
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                // Selects the TicketsOut module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.TicketsOut).ToString())
                    .FirstOrDefault();
                
                // Builds the renderer on the prepared model.
                var templateService = new TemplateService(orderModel);
                
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
                
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);
                
                // Copies from the module.
                telviRo.SetCopy(_template.Copy);
                
                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());
                
                // The cut follows.
                telviRo.FullPaperCut();
                
                // Print comes last.
                telviRo.Print();
            }
            catch
            {
            }
            
            // Returned on every path.
            return orderModel;
        }

        /// <summary>
        /// 打印退款收据
        /// </summary>
        /// <param name="refundItemModel"></param>
        public OrderModel PrintRefundReceipt(RefundItemModel refundItemModel)
        {
            // The refund slip is rendered from a new model assembled from refundItemModel, and
            // that new model is what the caller gets back.
            var orderModel = new OrderModel();
            
            // Exceptions are logged by message, and the partly built model is returned.
            try
            {
                // The station comes from the refund request's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == refundItemModel.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                // Creates the order container on the new model if it has none, so the assignments
                // below have a target.
                if(orderModel.Order==null) orderModel.Order = new OrderListModel();
                // Ensures a transaction list exists before the refund transaction is added.
                if (orderModel.Order.Transactions == null) orderModel.Order.Transactions = new List<Transactions>();
                // The station name comes from the station row found above.
                orderModel.Order.StationName = station.Name;
                // Reads the operator from refundItemModel.Order, which must therefore be present.
                orderModel.Order.OperatorName = refundItemModel.Order.OperatorName;
                // The refunded items are carried over as RefundItems.
                orderModel.Order.RefundItems = refundItemModel.Items;
                // The refund transaction is appended to the list, making it the only entry when
                // the list was just created.
                orderModel.Order.Transactions.Add(refundItemModel.RefundTransaction);
                // Credit print data is passed through unchanged from the request.
                orderModel.OrderCreditPrintData = refundItemModel.OrderCreditPrintData;
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Parses a terminal response only when the new model carries an OrderTransaction
                // with stored response text.
                if (orderModel.OrderTransaction!=null && !string.IsNullOrEmpty(orderModel.OrderTransaction.TransactionResponse))
                {
                    // Uses the SerializeData helper.
                    var response = telviRo.Common.Helper.SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(orderModel.OrderTransaction.TransactionResponse);
                    // Exposed on the model for the template.
                    orderModel.TransactionResponse = response;
                }

                // Store information from the global cache.
                orderModel.StoreInformation = StoreCache.StoreInformation;
                
                // Selects the Refund module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.Refund).ToString())
                    .FirstOrDefault();
           
                // Renders the model assembled above.
                var templateService = new TemplateService(orderModel);
           
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
            
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
            
                // USB or network by ComType.
                var printer = GetPrinter(_printer);
            
                // Copies from the Refund module.
                printer.SetCopy(_template.Copy);

                // Renders and sends the image.
                printer.PrintImage(templateService.CreateImage());

                // The cut follows.
                printer.FullPaperCut();

                // Print comes last.
                printer.Print();
            }
            catch (Exception ex)
            {
                // Only the message is logged.
                LogRecorder.WriteLog(ex.Message);
            }

            // The assembled model is returned, not refundItemModel.
            return orderModel;
        }

        /// <summary>
        /// 打印退瓶收据
        /// </summary>
        /// <param name="refundItemModel"></param>
        public OrderModel PrintBottleReturnReceipt(RefundItemModel refundItemModel)
        {
            // Like the refund slip, a new model is built from refundItemModel, with bottle returns
            // in place of refunded items.
            OrderModel orderModel = new OrderModel();
            // Exceptions are logged and the new model is returned.
            try
            {
                // The station comes from the request's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == refundItemModel.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel; 
                } 
                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }   
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules.Where(m => m.TemplateId == _printer.TemplateId).ToList();
                
                // Creates the order container when the new model has none.
                if(orderModel.Order==null) orderModel.Order = new OrderListModel();
                // Ensures a transaction list exists.
                if (orderModel.Order.Transactions == null) orderModel.Order.Transactions = new List<Transactions>();
                // The station name is taken from the station row.
                orderModel.Order.StationName = station.Name;
                // The operator name comes from refundItemModel.Order.
                orderModel.Order.OperatorName = refundItemModel.Order.OperatorName;
                // Bottle returns are carried over for the template.
                orderModel.Order.BottleReturns = refundItemModel.BottleReturns;
                // The refund transaction is appended to the list.
                orderModel.Order.Transactions.Add(refundItemModel.RefundTransaction);
                // Credit print data passes through from the request.
                orderModel.OrderCreditPrintData = refundItemModel.OrderCreditPrintData;
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };

                //打印收据
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Parses a stored terminal response when an OrderTransaction is present.
                if (orderModel.OrderTransaction!=null && !string.IsNullOrEmpty(orderModel.OrderTransaction.TransactionResponse))
                {
                    // Uses the SerializeData helper.
                    var response = telviRo.Common.Helper.SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(orderModel.OrderTransaction.TransactionResponse);
                    // Exposed on the model.
                    orderModel.TransactionResponse = response;
                }
                
                // Store information from the global cache.
                orderModel.StoreInformation = StoreCache.StoreInformation;
                
                // Selects the BottleReturn module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.BottleReturn).ToString())
                    .FirstOrDefault();
                
                // Renders the assembled model.
                var templateService = new TemplateService(orderModel);
                
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
                
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var printer = GetPrinter(_printer);
                
                // Copies from the module.
                printer.SetCopy(_template.Copy);

                // Renders and sends the image.
                printer.PrintImage(templateService.CreateImage());
                
                // The cut follows.
                printer.FullPaperCut();
                
                // Print comes last.
                printer.Print();
            }
            catch (Exception ex)
            {
                // Only the message is logged.
                LogRecorder.WriteLog(ex.Message);
            }
            // Returns the assembled model.
            return orderModel;
        }

        /// <summary>
        /// 打印结账收据
        /// </summary>
        public OrderModel PrintCloseBatchReceipt(OrderModel  orderModel)
        {
            // Prints the batch closing statement. Exceptions go only to debug output.
            try
            {
                // The station comes from OrderCloseBatchModel rather than from the order, so that
                // model must be present.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.OrderCloseBatchModel.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };
                
                //打印收据
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Derives AmountWithoutCdp as Amount minus CDP on the caller's batch object, for
                // example 1000.00 − 30.00 = 970.00.
                orderModel.OrderCloseBatchModel.OrderBatches.AmountWithoutCdp =orderModel.OrderCloseBatchModel.OrderBatches.Amount -orderModel.OrderCloseBatchModel.OrderBatches.CDP;
                
                // Selects the ClosingPeriodStatement module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.ClosingPeriodStatement).ToString())
                    .FirstOrDefault();
                
                // Renders the model with the derived amount.
                var templateService = new TemplateService(orderModel);
                
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
                
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
                
                // USB or network by ComType.
                var telviRo = GetPrinter(_printer);
                
                // Copies from the module.
                telviRo.SetCopy(_template.Copy);
                
                // Renders and sends the image.
                telviRo.PrintImage(templateService.CreateImage());
                
                // The cut follows.
                telviRo.FullPaperCut();
                
                // Print comes last.
                telviRo.Print();
            }
            catch(Exception e)
            {
                // System.Diagnostics.Debug.WriteLine is conditional on DEBUG, so in release builds
                // the failure is not recorded anywhere.
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            
            // Returned on every path.
            return orderModel;
        }

        /// <summary>
        /// 打印存单收据
        /// </summary>
        /// <param name="orderModel"></param>
        public OrderModel PrintOrderCreditReceipt(OrderModel orderModel)
        {
            // Declared outside the try but assigned and used only inside it.
            Entity.OrderCredits orderCredits; 
            
            // Exceptions are logged by message and the model is returned.
            try
            {
                // The station comes from the order's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.Order.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }
                
                // Uses the station's receipt printer and its Template.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.ReceiptPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                // Creates the order container when missing.
                if(orderModel.Order==null) orderModel.Order = new OrderListModel();
                // Ensures a transaction list exists.
                if (orderModel.Order.Transactions == null) orderModel.Order.Transactions = new List<Transactions>();
                // The station name comes from the station row.
                orderModel.Order.StationName = station.Name;
                orderModel.Order.OperatorName = orderModel.Order.OperatorName;
                // The current transaction is appended to the order's transactions when one is
                // present.
                if(orderModel.OrderTransaction!=null)
                    orderModel.Order.Transactions.Add(orderModel.OrderTransaction);
                // Creates credit print data when missing so a barcode can be stored on it.
                if(orderModel.OrderCreditPrintData == null) orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel();
                
                //获取存单号
                orderCredits = orderModel.OrderTransaction == null ? null : DB.MySqlORM.DB.Select<Entity.OrderCredits>().Where(o => o.Id == orderModel.OrderTransaction.OrderCreditRefId).ToOne(); 
                // Just above, the credit record is found through the transaction's
                // OrderCreditRefId; when it exists, its GUID becomes the credit barcode, and
                // without a transaction or record no barcode is set.
                if(orderCredits != null) orderModel.OrderCreditPrintData.OrderCreditBarcode = orderCredits.GUID;
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };

                //打印收据
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();
                
                // Parses a stored terminal response when present.
                if (orderModel.OrderTransaction!=null && !string.IsNullOrEmpty(orderModel.OrderTransaction.TransactionResponse))
                {
                    // Uses the SerializeData helper.
                    var response = telviRo.Common.Helper.SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(orderModel.OrderTransaction.TransactionResponse);
                    // Exposed on the model.
                    orderModel.TransactionResponse = response;
                }

                // Store information from the global cache.
                orderModel.StoreInformation = StoreCache.StoreInformation;
                
                // Selects the OrderCredit module.
                var _template = _printer.Template.TemplateModules
                    .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.OrderCredit).ToString())
                    .FirstOrDefault();
           
                // Renders the model with the barcode and response.
                var templateService = new TemplateService(orderModel);
           
                // Page size first.
                templateService.SetPageSize(_printer.PaperSize);
            
                // Then the template.
                templateService.SetTemplate(_template.Module);
                
                // Preview printers return Base64 only.
                if (_printer.IsPreview == 1)
                {
                    // Renders to Base64.
                    string res = templateService.CreateImageToBase64();
                    // Stored as the preview.
                    orderModel.ReceiptPrintData.Preview = res;
                    // Returns without printing.
                    return orderModel;
                }
            
                // USB or network by ComType.
                var printer = GetPrinter(_printer);
            
                // Copies from the module.
                printer.SetCopy(_template.Copy);

                // Renders and sends the image.
                printer.PrintImage(templateService.CreateImage());

                // The cut follows.
                printer.FullPaperCut();

                // Print comes last.
                printer.Print();
            }
            catch (Exception ex)
            {
                // Only the message is logged.
                LogRecorder.WriteLog(ex.Message);
            }
            // Returned on every path.
            return orderModel;
        }

        /// <summary>
        /// 打印商品标签
        /// </summary>
        /// <param name="orderModel"></param>
        public MenuItemPrintLabelModel PrintItemLabel(MenuItemPrintLabelModel orderModel)
        {
            // Prints one label per SKU on the station's label printer. Exceptions are swallowed by
            // the empty catch.
            try
            {
                // The station comes from the label model's StationId.
                var station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderModel.StationId).ToOne();
                if (station == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Station Not Found!";
                    return orderModel;
                }

                // Reads the station's LabelPrinter instead of its ReceiptPrinter.
                var _printer = DB.MySqlORM.DB.Select<DevicePrinters>()
                    .Where(p => p.Id == station.LabelPrinter)
                    .Include(p => p.Template)
                    .ToOne();
                // Code 400 when the label printer row is missing.
                if (_printer == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Not Found!";
                    return orderModel;
                }
                // Code 400 when the template is missing.
                if (_printer.Template == null)
                {
                    orderModel.Code = 400;
                    orderModel.Message = "Printer Template Not Found!";
                    return orderModel;
                }
                
                //加载模板文件
                _printer.Template.TemplateModules = TemplateModules
                    .Where(m => m.TemplateId == _printer.TemplateId)
                    .ToList();
                
                //加载语言字典
                orderModel.TemplateLanguageDictionary = new TemplateLanguageDictionaryModel
                {
                    Dictionary = LanguageCache.TemplateDictionary,
                    Language = !string.IsNullOrEmpty(_printer.Language) ? _printer.Language.Split(',').Select(str => {return int.TryParse(str, out int temp)? temp : 0;}).ToList() : new List<int> {0 } 
                };

                //打印收据
                orderModel.StoreInformation = StoreCache.StoreInformation;
                // ReceiptPrintData is created only when absent; its Copies value drives the label
                // count below.
                orderModel.ReceiptPrintData ??= new ReceiptPrintDataModel();

                // The model is mutated once per SKU, and each label is rendered from the state set
                // in that iteration.
                foreach (var menuItem in orderModel.MenuItemSkus)
                {
                    // Starts from the SKU price. A positive bottle deposit is added, so 3.99 with
                    // a 0.10 deposit prints 4.09.
                    var price = menuItem.SkuPrice;
                    // The same item-level deposit applies to every SKU in the loop.
                    if (orderModel.MenuItems.BottleDepositList != null && orderModel.MenuItems.BottleDepositList.Value > 0)
                    {
                        // Deposit added on top of the SKU price.
                        price = price + orderModel.MenuItems.BottleDepositList.Value;
                    }

                    // The barcode, price and SKU are set before the service is built, so each
                    // label shows its own SKU.
                    orderModel.ReceiptPrintData.ItemBarcode = menuItem.Barcode;
                    // Price includes the deposit when one applies.
                    orderModel.Price = price;
                    // The current SKU is exposed for the template.
                    orderModel.MenuItemSku = menuItem;

                    // Selects the ItemLabelPrint module; the lookup repeats on every iteration.
                    var template = _printer.Template.TemplateModules
                        .Where(t => t.Key == ((int)PrinterEnum.TemplateKey.ItemLabelPrint).ToString())
                        .FirstOrDefault();

                    // Misc settings come from the printer JSON, with defaults when it is empty.
                    var misc = string.IsNullOrEmpty(_printer?.Misc)
                        ? new DevicePrinterMiscModel()
                        : JsonConvert.DeserializeObject<DevicePrinterMiscModel>(_printer.Misc);

                    // A new service per SKU, built from the model as just updated.
                    var templateService = new TemplateService(orderModel);
                    // Skipped when the JSON deserializes to null.
                    if (misc != null) templateService.SetMisc(misc);

                    // Page size from the label printer.
                    templateService.SetPageSize(_printer.PaperSize);

                    // Then the template.
                    templateService.SetTemplate(template.Module);

                    // Preview printers return after the first SKU, so later SKUs are not rendered.
                    if (_printer.IsPreview == 1)
                    {
                        // Renders the first label to Base64.
                        string res = templateService.CreateImageToBase64();
                        // Stored as the preview.
                        orderModel.ReceiptPrintData.Preview = res;
                        // Returns from inside the loop.
                        return orderModel;
                    }

                    // A new printer object is created for every SKU.
                    var telviRo = GetPrinter(_printer);

                    // Labels use PrintLabel with ReceiptPrintData.Copies instead of the SetCopy,
                    // PrintImage, FullPaperCut and Print sequence used for receipts.
                    telviRo.PrintLabel(templateService.CreateImage(), orderModel.ReceiptPrintData.Copies);
                }


            }
            catch
            {
            }

            // Returned after all SKUs, after a preview, after an early lookup failure or after a
            // swallowed exception.
            return orderModel;
        }
    }
}

/*
 * Loads database, license, Redis and INI settings into the shared caches at startup, and runs
 * date-driven background jobs on the main server. The constructor points the ORM at every entity
 * type first and then calls CacheService, which fills GlobalCache, StoreCache and SharedCache and
 * calls CacheParameter to turn parameter rows into typed flags. RestTicket and StartAutoBatch each
 * read a date parameter; once the current time passes it, they move it to the same time of day on
 * the first day after now, then either delete a Redis key or batch every terminal. StartAutoSync
 * uploads orders whose ids are queued in a Redis set and removes those ids only after the remote
 * side reports success.
 */
using Flurl.Http;
using FreeSql.DataAnnotations;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.LicenseBase;
using telviRo.Model;
using telviRo.Repository.Services;
using telviRo.Repository.Terminals;
using telviRo.ShareData;
using telviRo.Terminals.Model;

namespace telviRo.Repository
{
    public class InitialRepository
    {
        /// <summary>
        /// InitEntity runs before CacheService, so every entity type has passed through the ORM
        /// before CacheService queries any table.
        /// </summary>
        public InitialRepository()
        {
            InitEntity();
            CacheService();
        }


        /// <summary>
        /// Returns the router names in cache order. When GlobalCache.SystemRouter.Routers is null,
        /// it returns an empty list rather than null.
        /// </summary>
        public List<string> GetRouters()
        {
            List<string> list = new List<string>();
            if (GlobalCache.SystemRouter.Routers != null)
            {
                foreach (SystemRouters r in GlobalCache.SystemRouter.Routers)
                {
                    list.Add(r.Name);
                }
            }

            return list;
        }

        public void InitEntity()
        {
            // Collects every entity type in the telviRo.Entity namespace.
            var types = EntityHelper.GetAllEntityTypes("telviRo.Entity");
            foreach (var type in types)
            {
                // Only builds a query against each type; nothing materialises it, so no rows are
                // read here.
                MySqlORM.DB.Select<object>().AsType(type);
            }

            // This is the one query in the method that actually runs: an existence check on
            // OrderLists with its TransactionList collection included.
            var list = MySqlORM.DB.Select<OrderLists>().IncludeMany(o => o.TransactionList).Any();
        }

        /// <summary>
        /// Acts only on the main server, and only when a RestTicket row exists with a non-empty
        /// Value and a non-zero Status. DateTime.Parse has no guard here, so a Value it cannot
        /// parse throws to the caller.
        /// </summary>
        public void RestTicket(bool isMainServer)
        {
            if (!isMainServer) return;
            SettingParameters restParam = GlobalCache.ParameterCache.Parameters?.Find(p => p.Key == "RestTicket");
            if (restParam == null || string.IsNullOrEmpty(restParam.Value)) return;
            if (restParam.Status == 0) return;
            DateTime restDay = DateTime.Parse(restParam.Value);
            if (DateTime.Compare(DateTime.Now, restDay) > 0)
            {
                // Example: with restDay Jan 1 08:00 and now Jan 3 10:00, ts.Days is 2 and newDay
                // is Jan 4 08:00. At Jan 3 07:00, ts.Days is 1 and newDay is Jan 3 08:00. In both
                // cases the result is the first 08:00 after now.
                TimeSpan ts = DateTime.Now.Subtract(restDay);
                DateTime newDay = restDay.AddDays(ts.Days + 1);
                if (newDay.Date <= restDay.Date) return;
                // Stores the new date with the current culture's ToString, which is the same
                // format the DateTime.Parse above reads back.
                MySqlORM.DB.Update<SettingParameters>().Where(p => p.Key == "RestTicket")
                    .Set(t => t.Value == newDay.ToString()).ExecuteAffrows();
                // The Redis key ticket_number is deleted only after the stored date has been moved
                // forward.
                CSRedisORM.DB.Del("ticket_number");
            }
        }

        /// <summary>
        /// The job runs on Task.Run and is never awaited. This try/catch covers only starting the
        /// task, so exceptions thrown inside it do not reach this catch.
        /// </summary>
        public void StartAutoSync(bool isMainServer)
        {
            try
            {
                if (isMainServer)
                {
                    Task.Run(async () =>
                    {
                        var url = INIFileHelper.IniReadValue("REMOTESERVER", "OrderSync");
                        var apiUrl = $"{url}/{"api/v1/sync/order"}";
                        var apiUri = new Uri(apiUrl);
                        var cleanedApiUrl = apiUri.Scheme + "://" + apiUri.Authority + apiUri.AbsolutePath.Replace("//", "/");
                        // Reads every order id queued in the OrderLists set of the sync Redis
                        // database. An empty set means nothing is posted.
                        var orderLists = CSRedisORM.DB_SYNC.SMembers("OrderLists");
                        if (orderLists != null && orderLists.Any())
                        {
                            var paras = new OrderSyncModel();
                            paras.StoreMid = SharedCache.PlatformStoreMid;
                            paras.StoreId = SharedCache.PlatformStoreId;

                            var list = new List<telviRo.Entity.OrderLists>();
                            // Splits the ids into arrays of at most 20 by integer-dividing each
                            // index by 20. For example, 45 ids become chunks of 20, 20 and 5.
                            var result = orderLists.Select((x, i) => new { Value = x, Index = i })
                                                   .GroupBy(x => x.Index / 20)
                                                   .Select(g => g.Select(x => x.Value).ToArray())
                                                   .ToArray();
                            for (int i = 0; i < result.Length; i++)
                            {
                                var ids = result[i].Select(s => s).ToArray();
                                // Loads each chunk's orders with their items and each item's
                                // OrderItemTaxes. Ids that have no matching row are simply absent
                                // from the result.
                                var data = MySqlORM.DB.Select<OrderLists>().Where(o => ids.Contains(o.Id))
                                       .IncludeMany(o => o.Items, then => then.IncludeMany(i => i.OrderItemTaxes)).ToList();
                                if (data.Any())
                                {
                                    list.AddRange(data);
                                }
                            }

                            // All chunks are gathered into one list and sent in a single POST.
                            paras.OrderList = list;
                            // AllowAnyHttpStatus means a non-success HTTP status does not throw
                            // here; the outcome is judged only by the success field of the JSON
                            // body.
                            var response = await cleanedApiUrl.AllowAnyHttpStatus().PostJsonAsync(paras).ReceiveString();
                            var result2 = JsonConvert.DeserializeObject<OrderSyncResponseModel>(response);
                            if (result2 != null && result2.success)
                            {
                                // Removes exactly the ids read at the start, so ids added to the
                                // set during the upload stay queued for the next run.
                                CSRedisORM.DB_SYNC.SRem("OrderLists", orderLists.Cast<object>().ToArray());
                            }
                        }

                    });
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same main-server, fire-and-forget pattern as StartAutoSync. The outer catch sees only
        /// failures to start the task.
        /// </summary>
        public void StartAutoBatch(bool isMainServer)
        {
            try
            {
                if (isMainServer)
                {
                    Task.Run(() =>
                    {
                        // Skips the run while the parameter cache has never been filled. Otherwise
                        // it reloads every parameter row, so the latest AutoBatch date and Status
                        // are used.
                        if (GlobalCache.ParameterCache.Parameters == null) return;
                        GlobalCache.ParameterCache.Parameters = MySqlORM.DB.Select<SettingParameters>().ToList();
                        SettingParameters restParam = GlobalCache.ParameterCache.Parameters.Find(p => p.Key == "AutoBatch");
                        if (restParam == null || string.IsNullOrEmpty(restParam.Value)) return;
                        if (restParam.Status == 0) return;
                        var batchDay = DateTime.Parse(restParam.Value);
                        if (DateTime.Compare(DateTime.Now, batchDay) > 0)
                        {
                            // Uses the same roll-forward as RestTicket: the next batch date is the
                            // AutoBatch time of day on the first day after now.
                            var ts = DateTime.Now.Subtract(batchDay);
                            var newDay = batchDay.AddDays(ts.Days + 1);
                            if (newDay.Date <= batchDay.Date) return;
                            MySqlORM.DB.Update<SettingParameters>().Where(p => p.Key == "AutoBatch")
                                .Set(t => t.Value == newDay.ToString()).ExecuteAffrows();
                            // Batches every terminal. The per-terminal try means one failing
                            // terminal still lets the remaining ones run.
                            var terminals = MySqlORM.DB.Select<DeviceTerminals>().ToList();
                            foreach (var terminal in terminals)
                            {
                                try
                                {
                                    // When no station is linked to the terminal, the station id
                                    // stays an empty string.
                                    string stationId = "";
                                    var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Terminal == terminal.Id).ToOne();
                                    if (station != null) stationId = station.Id;
                                    var model = new TerminalModel();
                                    model.StationId = stationId;
                                    model.OperatorId = "";
                                    model.Terminal = terminal;
                                    var request = new RequestModel();
                                    request.Body = SerializeData.Serialize(model);
                                    request.StationId = stationId;
                                    BatchRepository repository = new BatchRepository(request);
                                    // Batch returns its outcome through payResponse. If that is
                                    // null, reading its fields throws and the catch below records
                                    // the failure instead.
                                    repository.Batch(out TerminalBatchResponse payResponse);
                                    // Writes one unread notification per terminal, carrying the
                                    // batch number, response code and message.
                                    var notify = new OrderBatchNotifications();
                                    notify.BatchId = payResponse.BatchNumber;
                                    notify.Code = payResponse.ResponseCode;
                                    notify.Message = payResponse.ResponseMessage;
                                    notify.TerminalName = terminal.Name;
                                    notify.IsRead = 0;
                                    MySqlORM.DB.Insert(notify).ExecuteAffrows();
                                }
                                catch (Exception ex)
                                {
                                    // The failure notification has an empty BatchId and Code, and
                                    // the exception message as its text.
                                    var notify = new OrderBatchNotifications();
                                    notify.BatchId = "";
                                    notify.Code = "";
                                    notify.Message = ex.Message;
                                    notify.TerminalName = terminal.Name;
                                    notify.IsRead = 0;
                                    MySqlORM.DB.Insert(notify).ExecuteAffrows();
                                    LogRecorder.WriteLog(ex.Message);
                                }
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog(ex.Message);
            }
        }


        /// <summary>
        /// Shape of the JSON reply from the order sync endpoint. StartAutoSync reads only success.
        /// </summary>
        public class OrderSyncResponseModel
        {
            public bool success { get; set; }

            public int code { get; set; }
            public string locale { get; set; }
            public string message { get; set; }
            public object data { get; set; }
        }


        /// <summary>
        /// Reloads every parameter row and copies selected keys, matched by enum name, into typed
        /// cache fields. When a key has no row, its field keeps its previous value, except
        /// IsItemPriceWithCdp, which is reset on every call. With duplicate keys, the first row
        /// returned wins.
        /// </summary>
        public static void CacheParameter()
        {
            //cache parameter
            GlobalCache.ParameterCache.Parameters = MySqlORM.DB.Select<SettingParameters>().ToList();

            var paramCdpAcct = GlobalCache.ParameterCache.Parameters
                        .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsCdpAccount.ToString()).FirstOrDefault();
            if (paramCdpAcct != null)
            {
                GlobalCache.ParameterCache.IsCdpAccount = paramCdpAcct.Status;
                // CdpRate is parsed from Value only when Status is 1; the IsPercentage check
                // decides which helper converts the text. Any other Status sets the rate to 0.00.
                if (paramCdpAcct.Status == 1)
                {
                    if (HelperFunctions.IsPercentage(paramCdpAcct.Value))
                    {
                        GlobalCache.ParameterCache.CdpRate = HelperFunctions.GetNumPercentage(paramCdpAcct.Value, '%');
                    }
                    else
                    {
                        GlobalCache.ParameterCache.CdpRate = HelperFunctions.GetNum(paramCdpAcct.Value, '%');
                    }
                }
                else
                {
                    GlobalCache.ParameterCache.CdpRate = 0.00M;
                }
            }

            // Defaults to 1 and changes only when the row's Value parses as an sbyte. For example,
            // "0" gives 0, while "yes" leaves 1.
            GlobalCache.ParameterCache.IsItemPriceWithCdp = 1;
            var importCdpPricingItem = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsItemPriceWithCdp.ToString()).FirstOrDefault();
            if (importCdpPricingItem != null && sbyte.TryParse(importCdpPricingItem.Value, out sbyte isItemPriceWithCdp))
            {
                GlobalCache.ParameterCache.IsItemPriceWithCdp = isItemPriceWithCdp;
            }

            var paramCdpDebit = GlobalCache.ParameterCache.Parameters
                        .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsCdpForDebit.ToString()).FirstOrDefault();
            if (paramCdpDebit != null) GlobalCache.ParameterCache.IsCdpForDebit = paramCdpDebit.Status;


            var ormPrint = GlobalCache.ParameterCache.Parameters
                           .Where(p => p.Key == SettingParameterEnum.ParameterKeys.PrintByStandardPrinter.ToString())
                           .FirstOrDefault();
            // Caches the whole parameter row rather than just its Status, unlike the other flags.
            if (ormPrint != null) GlobalCache.ParameterCache.PrintByStandardPrinter = ormPrint;

            //Barcode search options
            var elasticsMatch = GlobalCache.ParameterCache.Parameters
                           .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsBarcodeElasticsMatch.ToString())
                           .FirstOrDefault();
            if (elasticsMatch != null) GlobalCache.ParameterCache.IsBarcodeElasticsMatch = elasticsMatch.Status;

            var pluAndUpcMatch = GlobalCache.ParameterCache.Parameters
                           .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsBarcodePluOrUpcMatch.ToString())
                           .FirstOrDefault();
            if (pluAndUpcMatch != null) GlobalCache.ParameterCache.IsBarcodePluOrUpcMatch = pluAndUpcMatch.Status;


            var dualPricing = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsShowDualPricing.ToString()).FirstOrDefault();
            if (dualPricing != null) GlobalCache.ParameterCache.IsShowDualPricing = dualPricing.Status;

            var printAutoBatch = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsPrintAutoBatchReceipt.ToString()).FirstOrDefault();
            if (printAutoBatch != null) GlobalCache.ParameterCache.IsPrintAutoBatchReceipt = printAutoBatch.Status;

            var discountForCash = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsDiscountForCash.ToString()).FirstOrDefault();
            if (discountForCash != null) GlobalCache.ParameterCache.IsDiscountForCash = discountForCash.Status;

            var autoLogoutAfterPay = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsAutoLogoutAfterPay.ToString()).FirstOrDefault();
            if (autoLogoutAfterPay != null) GlobalCache.ParameterCache.IsAutoLogoutAfterPay = autoLogoutAfterPay.Status;

            var isGroupByItems = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsGroupByItems.ToString()).FirstOrDefault();
            if (isGroupByItems != null) GlobalCache.ParameterCache.IsGroupByItems = isGroupByItems.Status;

            var isOpenCashDrawerOnComplete = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsOpenCashDrawerOnComplete.ToString()).FirstOrDefault();
            if (isOpenCashDrawerOnComplete != null) GlobalCache.ParameterCache.IsOpenCashDrawerOnComplete = isOpenCashDrawerOnComplete.Status;

            var isShowMultipleTax = GlobalCache.ParameterCache.Parameters
            .Where(p => p.Key == SettingParameterEnum.ParameterKeys.IsShowMultipleTax.ToString()).FirstOrDefault();
            if (isShowMultipleTax != null) GlobalCache.ParameterCache.IsShowMultipleTax = isShowMultipleTax.Status;
        }

        /// <summary>
        /// Static, so it can run outside the constructor. One try surrounds every step: a failure
        /// stops all later steps, keeps the caches already filled, and logs only the message.
        /// </summary>
        public static void CacheService()
        {
            try
            {

                LicenseBase.License local = License.GetLicense();
                StoreCache.StoreInformation = local.StoreInformation;
                // The store mode comes from the Redis key demomoderetail rather than from MySQL.
                StoreCache.StoreMode = CSRedisORM.DB.Get("demomoderetail");
                StoreCache.Stations = MySqlORM.DB.Select<SettingStations>().ToList();


                GlobalCache.UserTokens.Tokens = MySqlORM.DB.Select<UserAccessTokens>().ToList();

                //cache taxes
                GlobalCache.Tax.Taxes = MySqlORM.DB.Select<SettingTax>().ToList();
                // The default tax is the first row whose IsDefault is 1, or null when none is
                // marked.
                GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();

                //cache router & module
                GlobalCache.SystemRouter.Routers = MySqlORM.DB.Select<SystemRouters>().ToList();
                GlobalCache.SystemRouter.Modules = MySqlORM.DB.Select<SystemModules>().ToList();

                //cache template dictionary
                GlobalCache.LanguageCache.TemplateDictionary = MySqlORM.DB.Select<TemplateLanguageDictionaries>().ToList();

                //cache printer
                GlobalCache.DeviceCache.DevicePrinters = MySqlORM.DB.Select<DevicePrinters>().ToList();

                //cache parameter
                GlobalCache.ParameterCache.IsCdpAccount = 0;
                // IsCdpAccount is reset to 0 just above, so without an IsCdpAccount row
                // CacheParameter leaves it at 0. RedisOrderSaveDays starts at 3, and the INI value
                // below replaces it only when it parses as an int.
                GlobalCache.ParameterCache.RedisOrderSaveDays = 3;
                CacheParameter();

                //cache settings
                if (int.TryParse(INIFileHelper.IniReadValue("SETTING", "RedisOrderSaveDays"), out int days))
                {
                    GlobalCache.ParameterCache.RedisOrderSaveDays = days;
                }

                //machine id
                SharedCache.MachineId = 1;
                if (ulong.TryParse(INIFileHelper.IniReadValue("SYSTEM", "MachineId"), out ulong mid))
                {
                    // MachineId stays 1 unless SYSTEM/MachineId in the INI file parses as a ulong.
                    SharedCache.MachineId = mid;
                }

                //All user permissions
                GlobalCache.UserList.Users = UserService.GetUserPermissions();

                //Init Printer 
                PrinterService printService = new PrinterService();
                // Printer receipt setup runs last, after devices, parameters and users are cached.
                printService.InitReceipt();
            }
            catch (Exception exception)
            {
                // Only the message is logged, so the failing step and its stack trace are not
                // kept.
                LogRecorder.WriteLog(exception.Message);
            }
        }
    }
}

/*
 * Builds the application's startup state: it first touches every entity type found in the
 * telviRo.Entity namespace through the ORM, then loads stores, taxes, routers, modules, language
 * templates, parameters and user permissions from the database into static caches. Parameter rows
 * are looked up by key, and their Status, Value or whole row is copied onto
 * GlobalCache.ParameterCache. Errors are logged rather than thrown, so a failed load can leave the
 * caches partly filled. GetRouters reads the router cache, so it returns names only after
 * CacheService has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Repository.Services;
using telviRo.ShareData;
using telviRo.Entity;
using telviRo.Common.Helper;
using telviRo.Common.Enum;

namespace telviRo.Repository
{
    public class InitialPriceChecker
    {
        /// <summary>
        /// InitEntity and CacheService share one try block, so if InitEntity throws, CacheService
        /// is skipped and only the exception message is logged.
        /// </summary>
        public InitialPriceChecker()
        {
            try
            {
                InitEntity();
                CacheService();
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog(ex.Message);
            }
        }


        /// <summary>
        /// Returns router names in cache order, or an empty list when Routers is null, for example
        /// when the load failed before the routers were read.
        /// </summary>
        public List<string> GetRouters()
        {
            List<string> routers = new List<string>();
            if (GlobalCache.SystemRouter.Routers != null)
            {
                foreach (SystemRouters r in GlobalCache.SystemRouter.Routers)
                {
                    routers.Add(r.Name);
                }
            }
            return routers;
        }


        /// <summary>
        /// 系统应用启动时,初始化实体
        /// </summary>
        public void InitEntity()
        {
            /////初始化数据库
            var entityTypes = EntityHelper.GetAllEntityTypes("telviRo.Entity");
            // Each discovered type is passed to the ORM's AsType on a new select, and nothing from
            // the call is kept.
            foreach (var type in entityTypes)
            {
                DB.Select<object>().AsType(type);
            }
        }


        /// <summary>
        /// 系统启动时,初始化数据缓存
        /// </summary>
        public static void CacheService()
        {
            // An exception at any step stops every later assignment: caches set before it keep
            // their new values, and the rest keep whatever they held before.
            try
            {
                //缓存门店
                StoreCache.Stations = DB.Select<SettingStations>().ToList();
                //缓存税项、系统路由、
                GlobalCache.Tax.Taxes = DB.Select<SettingTax>().ToList();
                // The first tax with IsDefault equal to 1, or null if no tax row is flagged.
                GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();
                GlobalCache.SystemRouter.Routers = DB.Select<SystemRouters>().ToList();
                GlobalCache.SystemRouter.Modules = DB.Select<SystemModules>().ToList();
                GlobalCache.LanguageCache.TemplateDictionary = DB.Select<TemplateLanguageDictionaries>().ToList();
                //缓存系统参数
                GlobalCache.ParameterCache.Parameters = DB.Select<SettingParameters>().ToList();
                // Reset to 0 before the lookup, so a missing PRG_AccountCDP row means CDP is off.
                GlobalCache.ParameterCache.IsCdpAccount = 0;
                try
                {
                    // Any failure while reading or converting the SETTING/RedisOrderSaveDays INI
                    // entry falls back to 3 days.
                    GlobalCache.ParameterCache.RedisOrderSaveDays = Convert.ToInt32(INIFileHelper.IniReadValue("SETTING", "RedisOrderSaveDays"));
                }
                catch
                {
                    GlobalCache.ParameterCache.RedisOrderSaveDays = 3;
                }
                var parameter = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.PRG_AccountCDP.ToString()).FirstOrDefault();
                if (parameter != null)
                {
                    GlobalCache.ParameterCache.IsCdpAccount = parameter.Status;
                    // The rate is parsed from the parameter's Value with '%' only when Status is
                    // 1. If the row is missing, CdpRate is left unchanged.
                    if (parameter.Status == 1)
                    {
                        GlobalCache.ParameterCache.CdpRate = HelperFunctions.GetNumPercentage(parameter.Value, '%');
                    }
                    else
                    {
                        GlobalCache.ParameterCache.CdpRate = 0m;
                    }
                }
                //是否商品价格带入成交差额
                GlobalCache.ParameterCache.IsItemPriceWithCdp = 0;
                parameter = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.PRG_PriceCDP.ToString()).FirstOrDefault();
                // Keeps the raw Status code, and the value 3 is tested further down.
                if (parameter != null) GlobalCache.ParameterCache.IsItemPriceWithCdp = parameter.Status;
                //借记卡是否参与成交差额
                var isCdpForDebit = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.PRG_IsCdpForDebit.ToString()).FirstOrDefault();
                // Unlike the CDP flags, this one has no default, so a missing row keeps the
                // previous value.
                if (isCdpForDebit != null) GlobalCache.ParameterCache.IsCdpForDebit = isCdpForDebit.Status;
                //是否按标准打印机打印
                var printIsByStandardPrinter = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.PRG_PRINTER.ToString()).FirstOrDefault();
                // Stores the whole parameter row rather than its Status.
                if (printIsByStandardPrinter != null) GlobalCache.ParameterCache.PrintByStandardPrinter = printIsByStandardPrinter;
                //是否弹性匹配
                var barcodelasticsparameter = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.Elastics_Match_Switch.ToString()).FirstOrDefault();
                if (barcodelasticsparameter != null) GlobalCache.ParameterCache.IsBarcodeElasticsMatch = barcodelasticsparameter.Status;
                //条码商品是否匹配plu和upc码
                var barcodeMatchparameter = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.Barcode_Match_Switch.ToString()).FirstOrDefault();
                if (barcodeMatchparameter != null) GlobalCache.ParameterCache.IsBarcodePluOrUpcMatch = barcodeMatchparameter.Status;

                //发票是否显示双价
                var businessID = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.PRG_PRINT_DualPrice_Switch.ToString()).FirstOrDefault();
                if (businessID != null) GlobalCache.ParameterCache.IsShowDualPricing = businessID.Status;
                //如果是cdp参差 并且 商品价格带入参差，强制裸价不显示
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 3) GlobalCache.ParameterCache.IsShowDualPricing = 0;

                //缓存用户权限列表
                GlobalCache.UserList.Users = UserService.GetUserPermissions();

            }
            catch (Exception ex) { 
                // Only the message is logged, without the stack trace.
                LogRecorder.WriteLog(ex.Message); 
            }

        }


        /// <summary>
        /// A nested model whose lowercase property names match the success, code, locale, message
        /// and data fields of an order sync response.
        /// </summary>
        public class OrderSyncResponseModel
        {
            public bool success { get; set; }
            public int code { get; set; }
            public string locale { get; set; }
            public string message { get; set; }
            public object data { get; set; }
        }
    }
}

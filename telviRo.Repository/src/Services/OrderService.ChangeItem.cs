/*
 * Applies point-of-sale edits to an order kept as serialized JSON in Redis under its RedisId, and
 * decodes weight or price barcodes printed by scales. The order-editing methods share one cycle.
 * If the key is missing, they return the request unchanged. Otherwise they load and deserialize
 * the cached OrderModel, merge the request into it, delete removed lines from MySQL, rerun
 * CalculateOrder, then write the model back and renew its expiry. While merging, SelectedKey moves
 * to the line just edited, or to the line after a removed one. CheckBarcode does not touch the
 * cache and only reads settings and menu data from MySQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlDB = telviRo.Common.DB.MySqlORM;
using telviRo.Model;
using telviRo.Common.Helper;
using static telviRo.Common.DB.CSRedisORM;
using CSRedis;
using telviRo.Repository.GlobalCache;
using telviRo.Entity.Model;
using telviRo.Entity;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {

        /// <summary>
        /// Merges price, quantity and discount edits into exchange items, regular items and lottery
        /// lines, matched by RedisKey. A matching incoming line with Quantity 0 removes that line
        /// instead. Incoming lines with no cached match are ignored, so this method can change and
        /// remove lines but never add them.
        /// </summary>
        public OrderModel ChangeItemPrice(OrderModel data)
        { 
            // With no cached order there is nothing to merge, so the caller gets its own model
            // back and CalculateOrder does not run.
            if (!DB.Exists(data.RedisId))
                return data;
            var rediskey = data.RedisId;
            var redisvalue =  DB.Get(data.RedisId);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(redisvalue);
            // A non-empty incoming Id replaces the cached one; a null or empty Id leaves the
            // cached value in place.
            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id=data.Id;
            if (orderModel.Order.ExchangeItems != null && orderModel.Order.ExchangeItems.Any())
            {
                // Lines to drop are collected and removed after the loop, because changing the
                // collection while the foreach is enumerating it would break the enumeration.
                List<OrderItemModel> deleteitems = new List<OrderItemModel>();
                // IsActive means the previous cached line was just queued for removal, so the next
                // line visited takes the selection. Example: with lines A, B, C and B sent at
                // Quantity 0, B is queued, then at C SelectedKey becomes C. If the removed line is
                // the last one, no later line exists and SelectedKey keeps its earlier value.
                bool IsActive = false;
                foreach (var item in orderModel.Order.ExchangeItems)
                {
                    if (IsActive)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        IsActive = false;
                    }
                        
                    if (data.Order.ExchangeItems != null && data.Order.ExchangeItems.Any())
                    {
                        foreach (var subitem in data.Order.ExchangeItems)
                        {
                            // Every incoming line is compared with every cached line, so the work
                            // grows with the product of the two counts.
                            if (subitem.RedisKey == item.RedisKey)
                            {
                                if (subitem.Quantity == 0)
                                {
                                    IsActive = true;
                                    deleteitems.Add(item);
                                }
                                else
                                {
                                    item.DiscountValue = subitem.DiscountValue;
                                    item.Quantity = subitem.Quantity;
                                    item.Price = subitem.Price;
                                    // Exchange totals are recomputed by GetItemTotal from the
                                    // merged values and also written back into the request line.
                                    // Regular items and lotteries below instead take the client's
                                    // Total as sent.
                                    subitem.Total = item.Total = GetItemTotal(item);
                                    
                                    orderModel.SelectedKey = item.RedisKey;
                                    IsActive = false;
                                }
                                
                            }
                        }
                    } 
                }
                if (deleteitems.Any())
                {
                    foreach (var d in deleteitems)
                    {
                        // A line that was never saved to MySQL has no Id and exists only in the
                        // cached model, so only the in-memory removal applies to it.
                        if (!string.IsNullOrEmpty(d.Id))
                            MySqlDB.DB.Delete<OrderItems>(d.Id).ExecuteAffrows();
                        orderModel.Order.ExchangeItems.Remove(d);
                    }
                }
            }
            // Regular items use the same merge and also carry Notes; their Total is copied from
            // the request, not recomputed here.
            if (orderModel.Order.Items != null && orderModel.Order.Items.Any())
            {
                List<OrderItemModel> deleteitems = new List<OrderItemModel>();
                bool IsActive = false;
                foreach (var item in orderModel.Order.Items)
                {
                    if (IsActive)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        IsActive = false;
                    }

                    if (data.Order.Items != null && data.Order.Items.Any())
                    {
                        foreach (var subitem in data.Order.Items)
                        {
                            if (subitem.RedisKey == item.RedisKey)
                            {
                                if (subitem.Quantity == 0)
                                {
                                    IsActive = true;
                                    deleteitems.Add(item);
                                }
                                else
                                {
                                    item.Notes = subitem.Notes;
                                    item.DiscountValue = subitem.DiscountValue;
                                    item.Quantity = subitem.Quantity;
                                    item.Price = subitem.Price;
                                    item.Total = subitem.Total;                                    
                                    orderModel.SelectedKey = item.RedisKey;
                                    IsActive = false;
                                    // GetCdpPrice runs only on CDP accounts with a positive rate,
                                    // and only after the client values have been copied in.
                                    // Whatever it changes on the item therefore overrides those
                                    // values.
                                    if (ParameterCache.IsCdpAccount==1 && ParameterCache.CdpRate> 0)
                                    {                                        
                                        GetCdpPrice(item);
                                    }
                                }

                            }
                        }
                    } 
                }
                if (deleteitems.Any())
                {
                    foreach (var d in deleteitems)
                    {
                        if (!string.IsNullOrEmpty(d.Id))
                            MySqlDB.DB.Delete<OrderItems>(d.Id).ExecuteAffrows();
                        orderModel.Order.Items.Remove(d);
                    }
                }
            }
            // Lottery lines follow the same merge, but removed ones are deleted from
            // LotteryTransactions instead of OrderItems.
            if (orderModel.Order.Lotteries != null && orderModel.Order.Lotteries.Any())
            {
                List<OrderLotteryModel> deleteditems = new List<OrderLotteryModel>();
                bool IsActive = false;
                foreach (var item in orderModel.Order.Lotteries)
                {
                    if (IsActive)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        IsActive = false;
                    }
                    if (data.Order.Lotteries != null && data.Order.Lotteries.Any())
                    {
                        foreach (var subitem in data.Order.Lotteries)
                        {
                            if (subitem.RedisKey == item.RedisKey)
                            {
                                if (subitem.Quantity == 0)
                                {
                                    IsActive = true;
                                    deleteditems.Add(item);
                                }
                                else
                                {                              
                                    item.Quantity = subitem.Quantity;
                                    item.Price = subitem.Price;                                    
                                    item.Quantity = subitem.Quantity;
                                    item.Total= subitem.Total;
                                    orderModel.SelectedKey = item.RedisKey;
                                    IsActive = false;
                                }

                            }
                        }
                    } 
                }
                if (deleteditems.Any())
                {
                    foreach (var d in deleteditems)
                    {
                        if (!string.IsNullOrEmpty(d.Id))
                            MySqlDB.DB.Delete<LotteryTransactions>(d.Id).ExecuteAffrows();
                        orderModel.Order.Lotteries.Remove(d);
                    }
                }
            } 
            // Totals are recalculated after all merges and removals, so the stored order matches
            // its remaining lines.
            orderModel = CalculateOrder(orderModel);
            DB.Set(rediskey, orderModel);
            // The expiry is renewed on every save, so an order stays cached for RedisOrderSaveDays
            // after its last edit rather than after its creation.
            DB.Expire(rediskey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }
        /// <summary>
        /// Uses the same merge as ChangeItemPrice for regular items and lotteries, and also takes
        /// Weight and WeightUnit for weighed items. Cached exchange items are left as they are.
        /// </summary>
        public OrderModel ChangeItemWeight(OrderModel data)
        {
            if (!DB.Exists(data.RedisId))
                return data;
            var rediskey = data.RedisId;
            var redisvalue = DB.Get(data.RedisId);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(redisvalue);
            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id = data.Id;
            if (orderModel.Order.Items != null && orderModel.Order.Items.Any())
            {
                List<OrderItemModel> deleteitems = new List<OrderItemModel>();
                bool IsActive = false;
                foreach (var item in orderModel.Order.Items)
                {
                    if (IsActive)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        IsActive = false;
                    }

                    if (data.Order.Items != null && data.Order.Items.Any())
                    {
                        foreach (var subitem in data.Order.Items)
                        {
                            if (subitem.RedisKey == item.RedisKey)
                            {
                                if (subitem.Quantity == 0)
                                {
                                    IsActive = true;
                                    deleteitems.Add(item);
                                }
                                else
                                {
                                    item.Notes = subitem.Notes;
                                    item.DiscountValue = subitem.DiscountValue;
                                    item.Quantity = subitem.Quantity;
                                    item.Weight = subitem.Weight;
                                    item.Price = subitem.Price;
                                    item.Total = subitem.Total;
                                    item.WeightUnit = subitem.WeightUnit;
                                    orderModel.SelectedKey = item.RedisKey;
                                    IsActive = false;
                                    if (ParameterCache.IsCdpAccount==1 && ParameterCache.CdpRate > 0)
                                    {
                                        GetCdpPrice(item);
                                    }
                                }

                            }
                        }
                    } 
                }
                if (deleteitems.Any())
                {
                    foreach (var d in deleteitems)
                    {
                        if (!string.IsNullOrEmpty(d.Id))
                            MySqlDB.DB.Delete<OrderItems>(d.Id).ExecuteAffrows();
                        orderModel.Order.Items.Remove(d);
                    }
                }
            }
            if (orderModel.Order.Lotteries != null && orderModel.Order.Lotteries.Any())
            {
                List<OrderLotteryModel> deleteditems = new List<OrderLotteryModel>();
                bool IsActive = false;
                foreach (var item in orderModel.Order.Lotteries)
                {
                    if (IsActive)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        IsActive = false;
                    }

                    if (data.Order.Lotteries != null && data.Order.Lotteries.Any())
                    {
                        foreach (var subitem in data.Order.Lotteries)
                        {
                            if (subitem.RedisKey == item.RedisKey)
                            {
                                if (subitem.Quantity == 0)
                                {
                                    IsActive = true;
                                    deleteditems.Add(item);
                                }
                                else
                                {
                                    item.Quantity = subitem.Quantity;
                                    item.Price = subitem.Price;
                                    item.Quantity = subitem.Quantity;
                                    item.Total = subitem.Total;
                                    
                                    orderModel.SelectedKey = item.RedisKey;
                                    IsActive = false;
                                }

                            }
                        }
                    } 
                }
                if (deleteditems.Any())
                {
                    foreach (var d in deleteditems)
                    {
                        if (!string.IsNullOrEmpty(d.Id))
                            MySqlDB.DB.Delete<LotteryTransactions>(d.Id).ExecuteAffrows();
                        orderModel.Order.Lotteries.Remove(d);
                    }
                }
            }
            orderModel = CalculateOrder(orderModel);
            DB.Set(rediskey, orderModel);
            DB.Expire(rediskey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }
        /// <summary>
        /// Switches the unit of matched regular items. Only UnitId is taken from the request, and
        /// GetUnitPrice then updates the line for that unit. Quantity is not examined, so this
        /// method never removes a line.
        /// </summary>
        public OrderModel ChangeItemUnit(OrderModel data)
        {
            if (!DB.Exists(data.RedisId))
                return data;
            var rediskey = data.RedisId;
            var redisvalue = DB.Get(data.RedisId);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(redisvalue);
            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id = data.Id;

            if (orderModel.Order.Items != null && orderModel.Order.Items.Any())
            {
                List<OrderItemModel> deleteitems = new List<OrderItemModel>();
                bool IsActive = false;
                foreach (var item in orderModel.Order.Items)
                {
                    if (IsActive)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        IsActive = false;
                    }

                    if (data.Order.Items != null && data.Order.Items.Any())
                    {
                        foreach (var subitem in data.Order.Items)
                        {
                            if (subitem.RedisKey == item.RedisKey)
                            {
                                item.UnitId = subitem.UnitId;
                                orderModel.SelectedKey = item.RedisKey;
                                // GetUnitPrice runs before GetCdpPrice, so the CDP step sees the
                                // line as already set for the new unit.
                                GetUnitPrice(item);
                                IsActive = false;
                                if (ParameterCache.IsCdpAccount==1 && ParameterCache.CdpRate > 0)
                                {
                                    GetCdpPrice(item);
                                }
                            }
                        }
                    } 
                }
                if (deleteitems.Any())
                {
                    foreach (var d in deleteitems)
                    {
                        if (!string.IsNullOrEmpty(d.Id))
                            MySqlDB.DB.Delete<OrderItems>(d.Id).ExecuteAffrows();
                        orderModel.Order.Items.Remove(d);
                    }
                }
            }
            orderModel = CalculateOrder(orderModel);
            DB.Set(rediskey, orderModel);
            DB.Expire(rediskey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }
        /// <summary>
        /// Voids or returns an order. The request's Order replaces the cached one as a whole
        /// instead of being merged line by line, and it is recalculated before the transaction
        /// check.
        /// </summary>
        public OrderModel Void(OrderModel data)
        {
            if (!DB.Exists(data.RedisId))
                return data;
            var rediskey = data.RedisId;
            var redisvalue = DB.Get(data.RedisId);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(redisvalue);
            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id = data.Id;
            orderModel.Order = data.Order;
            orderModel = CalculateOrder(orderModel);
            //退回的时候，就不能再保存订单了						
            if (orderModel.Order.Transactions == null || !orderModel.Order.Transactions.Where(t => t.TransType == 1).Any())
            {
                //退回订单，更新原主订单的备注和状态
                orderModel.Id = null;
                // rediskey was read before this point, so the model is still written back under
                // its original key even though its Id and RedisId are now cleared.
                orderModel.RedisId = null;
                // Using Order.Id as the key, these statements mark the saved order row with status
                // -1 and copies the request's Notes onto it. They also set the order's exchange
                // items and lottery entries to -1 and delete its per-item tax rows.
                MySqlDB.DB.Update<OrderLists>().Set(o => o.Notes == orderModel.Order.Notes).Set(o => o.Status == -1).Where(o => o.Id == orderModel.Order.Id).ExecuteAffrows();
                //修改兑换明细订单状态
                MySqlDB.DB.Update<OrderExchangeItems>().Set(o => o.Status == -1).Where(o => o.OrderId == orderModel.Order.Id).ExecuteAffrows();
                //修改抽奖序号状态
                MySqlDB.DB.Update<LotteryTransactions>().Set(o => o.Status == -1).Where(o => o.OrderId == orderModel.Order.Id).ExecuteAffrows();
                //删除单品税表
                MySqlDB.DB.Delete<telviRo.Entity.OrderItemTax>().Where(i => i.OrderId == orderModel.Order.Id).ExecuteAffrows();
                // The in-memory status mirrors the -1 written to the database, so the cached model
                // and the returned model agree with it.
                orderModel.Order.Status = -1;


            }
            // The model is cached again in both cases. When a transaction with TransType 1 exists,
            // only the recalculated order is stored and nothing in MySQL changes.
            DB.Set(rediskey, orderModel);
            DB.Expire(rediskey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays)); 
            return orderModel;
        }
        /// <summary>
        /// Decodes a scale barcode using the format's Rule, a dash-separated list of segments, each
        /// a field letter followed by a width, and looks up the item it names. Example: Rule
        /// D2-P5-W5-C1 with data 2100123012501 gives Department 21, UPC 00123, Weight 12.50 and
        /// CheckSum 1. IsScaleBarcode is set to true only after the department and item checks
        /// pass.
        /// </summary>
        public ScaleBarcodeModel CheckBarcode(string data, SettingScaleBarcodeFormats formats,OrderModel orderModel)
        {
            //秤条码校验
            ScaleBarcodeModel result = new ScaleBarcodeModel();
            result.OrderModel = orderModel;
            // Without a format or a department list no barcode can be recognized, so the result is
            // returned holding only the order.
            if (formats == null || string.IsNullOrEmpty(formats.Departments))
                return result;
            try
            {
                result.IsScaleBarcode = false;
               
                // sum adds the first digit run of each segment; for D2-P5-W5-C1 that is 2+5+5+1 =
                // 13, and data must have exactly that many characters.
                string[] rulearry = formats.Rule.Split("-");
                int sum = 0;
                foreach (string rule in rulearry)
                {
                    Match m = System.Text.RegularExpressions.Regex.Match(rule, @"\d+");
                    if (m.Success)
                    {
                        sum += int.Parse(m.Value);
                    }

                }
                //字符长度
                if (data.Length != sum)
                {
                    return result;
                }
                int currentindex = 0;
                
                foreach(string rule in rulearry)
                {
                    // t keeps only the letters, which form the field code, and l keeps everything
                    // except letters, which is the width; with IgnoreCase, D2 splits into D and 2.
                    string t = System.Text.RegularExpressions.Regex.Replace(rule, "[0-9]", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    string l = System.Text.RegularExpressions.Regex.Replace(rule, "[a-z]", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // Unrecognized codes are skipped, but currentindex still moves past their
                    // width, so the later fields stay aligned.
                    switch (t.ToUpper())
                    {
                        case "D":
                            result.Department = data.Substring(currentindex, int.Parse(l));
                            break;
                        case "P":
                            result.UPC = data.Substring(currentindex, int.Parse(l));
                            break;
                        case "M":
                            // Money and weight fields hold hundredths: the slice 01250 parses to
                            // 1250 and becomes 12.50.
                            result.Total = decimal.Parse(data.Substring(currentindex, int.Parse(l))) * 0.01M;
                            break;
                        case "W":
                            result.Weight = decimal.Parse(data.Substring(currentindex, int.Parse(l))) * 0.01M;
                            break;
                        case "C":
                            result.CheckSum = data.Substring(currentindex, int.Parse(l));
                            break;
                    }
                    currentindex += int.Parse(l);

                }
                List<SettingBarcodeDepartmentModel> taxes = new List<SettingBarcodeDepartmentModel>();
                // If the Departments JSON cannot be parsed, the error is swallowed and taxes stays
                // empty, so the department check below rejects every barcode.
                try
                {
                    List<SettingBarcodeDepartmentModel> exitems = SerializeData.DeserializeObject<List<SettingBarcodeDepartmentModel>>(formats.Departments);

                    foreach (var extax in exitems)
                    {
                        var item = new SettingBarcodeDepartmentModel();
                        item.DeptId = extax.DeptId;
                        item.TaxId = extax.TaxId;
                        item.TaxTitle = extax.TaxTitle;
                        taxes.Add(item);
                    }
                }
                catch
                {

                }
                // The decoded department must be one configured for scale barcodes. It is compared
                // as a string, so leading zeros must match the configured DeptId exactly.
                if (!taxes.Select(d => d.DeptId).ToList().Contains(result.Department))
                {
                    return result;
                }
                // When the IsScaleFollowItemDepartment parameter has Status 1, the UPC lookup also
                // requires one of the item's categories to belong to the barcode's department.
                // Otherwise any menu item with that UPC matches.
                SettingParameters attr = ParameterCache.Parameters?.Where(p => p.Key == "IsScaleFollowItemDepartment").FirstOrDefault();

                MenuItems menu = null;
                if (attr != null && attr.Status == 1)
                {
                    menu = MySqlDB.DB
                        .Select<MenuItems>().Where(p => p.UPC == result.UPC)
                        .IncludeMany(p => p.Languages)
                        .IncludeMany(c => c.Categories)
                        .Where(p => p.Categories.Any(c => c.DepartmentId == result.Department)).ToOne();
                }
                else
                {
                    menu = MySqlDB.DB
                        .Select<MenuItems>().Where(p => p.UPC == result.UPC)
                        .IncludeMany(p => p.Languages)
                        .ToOne();
                }
                // With IsBarcodePluOrUpcMatch set to 1, an unknown UPC rejects the barcode.
                // Otherwise the barcode is accepted with no item, and department taxes are
                // attached below.
                if (ParameterCache.IsBarcodePluOrUpcMatch == 1 && menu == null)
                {
                    return result;
                }
                result.IsScaleBarcode = true;
                if (result?.UPC != null && int.TryParse(result.UPC, out int _UPC) && _UPC > 0)
                {
                    if (menu != null)
                    {
                        if (!string.IsNullOrEmpty(menu.BottleDepositId))
                            menu.BottleDepositList = MySqlDB.DB.Select<SettingBottleDeposit>(menu.BottleDepositId).ToOne();
                        // A single category link, read with ToOne, supplies the item's CategoryId
                        // and DepartmentId.
                        var category = MySqlDB.DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == menu.Id).Include(c => c.ItemCategory).ToOne();
                        if (category?.ItemCategory != null)
                        {
                            menu.CategoryId = category.ItemCategory.Id;
                            menu.DepartmentId = category.ItemCategory.DepartmentId;
                        }
                    }
                    result.Item = menu;
                }
                // A zero UPC or an unmatched item takes the tax rates of the department's
                // configured TaxId. If UPC is null or not an integer, int.Parse throws here and
                // control passes to the catch below.
                if (int.Parse(result.UPC) == 0 || result.Item == null)
                {
                    SettingBarcodeDepartmentModel tax = taxes.Where(d => d.DeptId == result.Department).FirstOrDefault();
                    if (tax != null)
                    {
                        result.Taxes = MySqlDB.DB.Select<SettingTax>().Where(d => d.Id == tax.TaxId).ToList();
                    }
                }
                return result;

            }
            catch(Exception ex)
            {
                // Any parse or substring error lands here. The message goes only to debug output,
                // and the result is returned as filled up to that point.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return result;
            }
        }
        /// <summary>
        /// Applies an order-level discount. Only DiscountValue and SelectedKey are taken from the
        /// request; line items stay as cached, and CalculateOrder derives the totals from them.
        /// </summary>
        public OrderModel OrderDiscount(OrderModel data)
        {
            // A request without an Order has no discount to read, so it is returned unchanged.
            if (!DB.Exists(data.RedisId) || data.Order==null)
                return data;
            var rediskey = data.RedisId;
            var redisvalue = DB.Get(data.RedisId);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(redisvalue);
            // If the cached model has no Order, the discount is dropped, but the selection is
            // still updated and the order is still recalculated and saved.
            if (orderModel.Order != null)
            {
                orderModel.Order.DiscountValue = data.Order.DiscountValue;
            }
            orderModel.SelectedKey = data.SelectedKey;
            orderModel = CalculateOrder(orderModel);
            DB.Set(rediskey, orderModel);
            DB.Expire(rediskey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }
    }

}

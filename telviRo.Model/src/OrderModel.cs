using System;
using System.Collections.Generic;
using telviRo.Entity;
using telviRo.Model.Interface;
using telviRo.Model.Terminal;

namespace telviRo.Model
{
    /// <summary>
    /// 订单总体实体
    /// </summary>
    [System.Serializable]
    public class OrderModel : IPrintModel
    {
        /// <summary>
        /// 当前订单的主键ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 当前订单的REDIS主键ID
        /// </summary>
        public string RedisId { get; set; }

        /// <summary>
        /// Item插入的位置
        /// </summary>
        public int? InsertPositon { get; set; }

        /// <summary>
        /// 当前选中的Item的Key
        /// </summary>
        public string SelectedKey { get; set; }

        /// <summary>
        /// 当前操作时间
        /// </summary>
        public DateTime? CurrentDateTime { get; set; }

        /// <summary>
        /// 订单具体的数据，里面包含了 Items 明细和 L的新建时间
        /// </summary>
        public OrderListModel Order { get; set; }

        /// <summary>
        /// 当前订单所在班次
        /// </summary>
        public string ShiftId { get; set; }

        /// <summary>
        /// 出票机交易Entity
        /// </summary>
        public LotteryTransactions LotteryTransactions { get; set; }

        /// <summary>
        /// 礼品卡交易Entity
        /// </summary>
        public GiftCardTransactions GiftCardTransaction { get; set; }

        /// <summary>
        /// 订单交易Entity
        /// </summary>
        public Transactions OrderTransaction { get; set; }

        /// <summary>
        /// 订单交易集合
        /// </summary>
        public List<Transactions> OrderTransactions { get; set; }

        /// <summary>
        /// Raw MenuItems entities, not OrderItemModel, so order-line fields such as Quantity and
        /// Total are absent here.
        /// </summary>
        public List<MenuItems> BarcodeItems { get; set; }

        /// <summary>
        /// 交易方式回执信息（刷卡）
        /// </summary>
        public TerminalTransactionResponseModel TransactionResponse { get; set; }

        /// <summary>
        /// 当前操作的提示文言
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 判断添加的Item和旧的Item是否相同
        /// </summary>
        public bool IsNewItemAdded { get; set; }

        /// <summary>
        /// 是否为含CDP的显示价格
        /// </summary>
        public sbyte IsItemPriceWithCdp { get; set; }


        /// <summary>
        /// 订单总数量
        /// </summary>
        public decimal ItemQuantity { get; set; }

        /// <summary>
        /// 订单总价 不带折扣的
        /// </summary>
        public decimal Subtotal { get; set; }

        /// <summary>
        /// 订单总TAX
        /// </summary>
        public decimal Tax { get; set; }

        /// <summary>
        /// 订单总TAX
        /// </summary>
        public decimal TaxPay { get; set; }

        /// <summary>
        /// EBT总价
        /// </summary>
        public decimal EbtTotal { get; set; }

        /// <summary>
        /// CASH总价
        /// </summary>
        public decimal CashTotal { get; set; }

        /// <summary>
        /// CardCash总价
        /// </summary>
        public decimal CardTotal { get; set; }

        /// <summary>
        /// 折扣总价
        /// </summary>
        public decimal SaveTotal { get; set; }

        /// <summary>
        /// CDP总价
        /// </summary>
        public decimal CdpTotal { get; set; }

        /// <summary>
        /// 订单折扣比例
        /// </summary>
        public decimal OrderDiscountPercentage { get; set; }

        /// <summary>
        /// Loyalty积分Balance
        /// </summary>
        public decimal PointBalance { get; set; }

        /// <summary>
        /// 是否创建订单时使用Cdp账户功能
        /// </summary>
        public sbyte IsCdpAccount = 0;

        /// <summary>
        /// 是否paybulk支付后是否自动登出标识(非0标识打开）
        /// </summary>
        public sbyte IsAutoLogoutAfterPay
        {
            get; set;
        }

        /// <summary>
        /// 订单选择的促销活动
        /// </summary>
        public List<PromotionLists> Promotions{ get; set; }

        /// <summary>
        /// 订单打印指定打印机
        /// </summary>
        public sbyte IsPrintByStandardPrinter = 0;

        /// <summary>
        /// 判断是否当前打印请求只发送订单打印失败的打印机名
        /// </summary>
        public bool IsLocked { get; set; } = false;


        /// <summary>
        /// 店铺信息
        /// </summary>
        public StoreInformationModel StoreInformation { get; set; }

        /// <summary>
        /// 订单收据打印数据
        /// </summary>
        public ReceiptPrintDataModel ReceiptPrintData { get; set; }

        /// <summary>
        /// 获取订单债权相关打印数据
        /// </summary>
        public OrderCreditPrintDataModel OrderCreditPrintData { get; set; }

        /// <summary>
        /// 是否整体订单CDP还原：true为CDP whole order transaction
        /// </summary>
        public bool IsCdpOrder = false;

        /// <summary>
        /// 订单退款计算 20220119
        /// </summary>
        public RefundCalculatorModel RefundCalculator { get; set; }
        /// <summary>
        /// Init and PageSize are public fields, as are IsCdpAccount, IsPrintByStandardPrinter and
        /// IsCdpOrder. Newtonsoft serializes them, but code that reflects only over properties
        /// skips them.
        /// </summary>
        public bool Init;
        /// <summary>
        /// 0 when not sent.
        /// </summary>
        public int PageSize;
        /// <summary>
        /// BeginShift  CloseCurrentBatch  CloseAllBatchs
        /// </summary>
        public int Code { get; set; } = 0;

        public OrderCloseBatchModel OrderCloseBatchModel { get; set; }

        /// <summary>
        /// 单班次报表
        /// </summary>
        public Dictionary<dynamic, decimal?> ShiftReport { get; set; }

        public BoardTimesheets Timesheets { get; set; }

        /// <summary>
        ///  班次
        /// </summary>
        public BoardShiftTansactions PayoutReport { get; set; }

        /// <summary>
        /// 打印格式文案(打印列表格式的语言)
        /// </summary>
        public TemplateLanguageDictionaryModel TemplateLanguageDictionary { get; set; }

        /// <summary>
        /// 缺货商品列表
        /// </summary>
        public List<OrderItemModel> StockOutItems
        {
            // Each entry carries Stock, IsStock and IsStockOut from OrderItemModel.
            get; set;
        }
    }
}

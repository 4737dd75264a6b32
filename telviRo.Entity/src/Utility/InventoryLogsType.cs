/*
 * Values of inventory_stock_logs.type: 1 records stock in, 2 records stock out.
 */
namespace telviRo.Entity
{
    /// <summary>
    /// inventory_stock_logs.type
    /// </summary>
    public enum InventoryLogsType
    {
        In = 1,
        Out = 2
    }
}

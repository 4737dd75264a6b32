/*
 * Payment categories; Empty, value 0, is the enum default.
 */
namespace POSLink2.Const
{
    public enum EdcType
    {
        Empty,
        All,
        Credit,
        Debit,
        Ebt,
        Gift,
        Loyalty,
        Cash,
        Check,
        Other
    }
}

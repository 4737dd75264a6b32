/*
 * Maps numeric tender codes 1 to 14 to their display names.
 */
using System.Collections.Generic;

namespace telviRo.Repository.Common
{
    public class TenderType
    {
        /// <summary>
        /// A list of TenderTypes
        /// </summary>
        public static Dictionary<int, string> Type
        {
            get
            {
                // The getter builds a new dictionary on every read, so a caller that changes its
                // copy affects no other caller; indexing with a code outside 1 to 14 throws
                // KeyNotFoundException, while TryGetValue returns false.
                Dictionary<int, string> dicTenders = new Dictionary<int, string>();
                dicTenders.Add(1, "CASH");
                dicTenders.Add(2, "CREDIT CARD");
                dicTenders.Add(3, "EBT");
                dicTenders.Add(4, "GIFT CARD");
                dicTenders.Add(5, "LOYALTY");
                dicTenders.Add(6, "CREDIT");
                dicTenders.Add(7, "WIC");
                dicTenders.Add(8, "COUPON");
                dicTenders.Add(9, "VIRTUAL");
                dicTenders.Add(10, "THIRD");
                dicTenders.Add(11, "Lottery");
                dicTenders.Add(12, "OrderCredit");
                dicTenders.Add(13, "HouseAccount");
                dicTenders.Add(14, "Check");

                return dicTenders;
            }
        }
    }
}

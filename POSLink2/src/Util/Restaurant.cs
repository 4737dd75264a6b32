/*
 * Carries table, guest and ticket values for a restaurant transaction. MakeRestaurantInfo renders
 * the non-empty ones as TABLE=, GUEST= and TICKET= pairs, in that order, joined by the 0x1F
 * separator with no trailing separator. The three properties are plain getters and setters over
 * those fields.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 餐饮信息类
    /// </summary>
    [ComVisible(true)]
    [Guid("7979FE8F-1125-4EFD-84E0-B924FDA73735")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Restaurant
    {
        /// <summary>
        /// 餐位号
        /// </summary>
        private string _tableNumber;

        /// <summary>
        /// 就餐人数
        /// </summary>
        private string _guestNumber;

        /// <summary>
        /// 账单号
        /// </summary>
        private string _ticketNumber;

        /// <summary>
        /// Fields start null, so an untouched instance renders as an empty string.
        /// </summary>
        public Restaurant()
        {
        }

        /// <summary>
        /// 完成餐饮信息
        /// </summary>
        /// <returns>餐饮信息</returns>
        internal string MakeRestaurantInfo()
        {
            var strRestaurantInfo = "";

            // Null and empty are both skipped, so only the values a caller supplies produce a key.
            if (!string.IsNullOrEmpty(_tableNumber))
            {
                strRestaurantInfo += "TABLE=";
                strRestaurantInfo += _tableNumber;
                strRestaurantInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_guestNumber))
            {
                strRestaurantInfo += "GUEST=";
                strRestaurantInfo += _guestNumber;
                strRestaurantInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_ticketNumber))
            {
                strRestaurantInfo += "TICKET=";
                strRestaurantInfo += _ticketNumber;
                strRestaurantInfo += "\x1f";
            }

            // Example: with only GuestNumber "4" set, the builder holds "GUEST=4\x1f", and this
            // trim leaves "GUEST=4".
            if (strRestaurantInfo.EndsWith("\x1f"))
            {
                strRestaurantInfo = strRestaurantInfo.Substring(0, strRestaurantInfo.Length - 1);
            }

            return strRestaurantInfo;
        }

        /// <summary>
        /// 餐位号
        /// </summary>
        public string TableNumber
        {
            get { return _tableNumber; }
            set { _tableNumber = value; }
        }

        /// <summary>
        /// 就餐人数
        /// </summary>
        public string GuestNumber
        {
            get { return _guestNumber; }
            set { _guestNumber = value; }
        }

        /// <summary>
        /// 账单号
        /// </summary>
        public string TicketNumber
        {
            get { return _ticketNumber; }
            set { _ticketNumber = value; }
        }
    }
}

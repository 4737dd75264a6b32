/*
 * Holds stay length, room charge and room tax as strings and renders them as one comma-separated
 * positional value. The order is StayDuration, RoomRateAmount, RoomRateTax, and the result is
 * passed through Common.RemoveUslessSeparator with "," as the separator.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 酒店数据类
    /// </summary>
    [ComVisible(true)]
    [Guid("DDABAF13-7306-46EA-AF82-5902DDDA92A1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class RoomRate
    {
        /// <summary>
        /// 入住天数
        /// </summary>
        private string _stayDuration;

        /// <summary>
        /// 住宿费
        /// </summary>
        private string _roomRateAmount;

        /// <summary>
        /// 住宿税费
        /// </summary>
        private string _roomRateTax;

        public RoomRate()
        {
        }

        /// <summary>
        /// 完成酒店数据
        /// </summary>
        /// <returns>酒店数据</returns>
        internal string MakeRoomRate()
        {
            // Unlike the key=value builders, every position is written even when empty. C#
            // concatenation adds nothing for an unset (null) property, so an empty instance yields
            // ",," before the helper runs.
            var strRoomRate = "";

            strRoomRate += StayDuration;
            strRoomRate += ",";
            strRoomRate += RoomRateAmount;
            strRoomRate += ",";
            strRoomRate += RoomRateTax;

            return Common.RemoveUslessSeparator(strRoomRate, ",");
        }

        /// <summary>
        /// 入住天数
        /// </summary>
        public string StayDuration
        {
            get { return _stayDuration; }
            set { _stayDuration = value; }
        }

        /// <summary>
        /// 住宿费
        /// </summary>
        public string RoomRateAmount
        {
            get { return _roomRateAmount; }
            set { _roomRateAmount = value; }
        }

        /// <summary>
        /// 住宿税费
        /// </summary>
        public string RoomRateTax
        {
            get { return _roomRateTax; }
            set { _roomRateTax = value; }
        }
    }
}

/*
 * Holds one extra charge as an item type and an amount, and renders it as "type,amount" for the
 * '|'-separated list that AutoRental builds.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DFCAA499-E94D-4CCB-958D-2B6BDD2C3B6F")]
    public class ExtraChargeItem
    {
        string _itemType;
        string _extraChargeAmount;
        public ExtraChargeItem()
        {
            _itemType = "";
            _extraChargeAmount = "";
        }

        /// <summary>
        /// No separator cleanup happens here, so an item with both values empty still renders as a
        /// lone comma.
        /// </summary>
        internal string MakeExtraChargeItemInfo()
        {
            string strExtraChargeItemInfo =
                _itemType + "," +
                _extraChargeAmount;

            return strExtraChargeItemInfo;
        }

        public string ItemType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }

        public string ExtraChargeAmount
        {
            get { return _extraChargeAmount; }
            set { _extraChargeAmount = value; }
        }
    }
}

/*
 * Holds auto-rental details as strings set through COM-visible properties and turns them into one
 * positional record for a request. MakeAutoRentalInfo joins 24 values in a fixed order with the
 * unit separator U+001F. The 23rd value is the extra-charge list built by
 * MakeExtraChargeItemsInfo. The joined text and the separator are then passed to
 * Common.RemoveUslessSeparator. Each ExtraChargeItem contributes its own "type,amount" text, and
 * items are joined with '|'. Every property except VehicleClassId reads and writes its field
 * directly; VehicleClassId converts through Common helpers.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// ComVisible with an AutoDual class interface exposes the class and its public members to COM
    /// clients, and the fixed Guid is the class identity those clients register against, so
    /// changing it breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4D829488-EBE8-4711-88F4-27E8C78534C3")]
    public class AutoRental
    {
        string _agreementNumber;
        string _dailyRate;
        string _rentalDuration;
        string _insuranceAmount;
        string _allocatedMiles;
        string _mileRate;
        string _name;
        string _driverLicenseNumber;
        string _rentalProgramType;
        string _pickupLocationName;
        string _pickupCity;
        string _pickupState;
        string _pickupCountryCode;
        string _pickupDatetime;
        string _returnLocation;
        string _returnCity;
        string _returnState;
        string _returnCountryCode;
        string _returnDatetime;
        string _totalMiles;
        string _customerTaxID;
        /// <summary>
        /// Holds the string form of a Const.VehicleClassId; only the VehicleClassId property
        /// converts into and out of it.
        /// </summary>
        string _vehicleClassId;
        /// <summary>
        /// Null until set; MakeExtraChargeItemsInfo treats a null array and an empty one alike, as
        /// no items.
        /// </summary>
        ExtraChargeItem[] _extraChargeItems;
        string _extraChargesAmount;

        /// <summary>
        /// Strings start empty, so getters return "" rather than null for unset values; the
        /// extra-charge array starts null, meaning no items.
        /// </summary>
        public AutoRental()
        {
            _agreementNumber = "";
            _dailyRate = "";
            _rentalDuration = "";
            _insuranceAmount = "";
            _allocatedMiles = "";
            _mileRate = "";
            _name = "";
            _driverLicenseNumber = "";
            _rentalProgramType = "";
            _pickupLocationName = "";
            _pickupCity = "";
            _pickupState = "";
            _pickupCountryCode = "";
            _pickupDatetime = "";
            _returnLocation = "";
            _returnCity = "";
            _returnState = "";
            _returnCountryCode = "";
            _returnDatetime = "";
            _totalMiles = "";
            _customerTaxID = "";
            _vehicleClassId = "";
            _extraChargeItems = null;
            _extraChargesAmount = "";
        }

        internal string MakeAutoRentalInfo()
        {
            // The output is positional, so reordering or inserting a value here shifts every later
            // field. Unset values still contribute their separator: with only AgreementNumber "A1"
            // set, the joined text is "A1" followed by 23 separators before it goes to
            // Common.RemoveUslessSeparator.
            string strAutoRentalInfo =
                _agreementNumber + "\u001F" +
                _dailyRate + "\u001F" +
                _rentalDuration + "\u001F" +
                _insuranceAmount + "\u001F" +
                _allocatedMiles + "\u001F" +
                _mileRate + "\u001F" +
                _name + "\u001F" +
                _driverLicenseNumber + "\u001F" +
                _rentalProgramType + "\u001F" +
                _pickupLocationName + "\u001F" +
                _pickupCity + "\u001F" +
                _pickupState + "\u001F" +
                _pickupCountryCode + "\u001F" +
                _pickupDatetime + "\u001F" +
                _returnLocation + "\u001F" +
                _returnCity + "\u001F" +
                _returnState + "\u001F" +
                _returnCountryCode + "\u001F" +
                _returnDatetime + "\u001F" +
                _totalMiles + "\u001F" +
                _customerTaxID + "\u001F" +
                _vehicleClassId + "\u001F" +
                MakeExtraChargeItemsInfo() + "\u001F" +
                _extraChargesAmount;

            string strRedundantSep = "";
            strRedundantSep += "\u001F";
            return Common.RemoveUslessSeparator(strAutoRentalInfo, strRedundantSep);
        }

        /// <summary>
        /// Returns "" for a null or empty array; otherwise it joins each item's
        /// MakeExtraChargeItemInfo text with '|'. For items ("A","10.00") and ("B","5.00") the
        /// result is "A,10.00|B,5.00". Elements are used without a null check, so every entry must
        /// be non-null.
        /// </summary>
        string MakeExtraChargeItemsInfo()
        {
            if (_extraChargeItems == null || _extraChargeItems.Length == 0)
                return "";

            string strItemsInfo = "";
            for (int i = 0; i < _extraChargeItems.Length; i++)
            {
                // The bar goes before every item except the first, so no leading or trailing bar
                // appears, and a single item yields just its own text.
                if (i != 0)
                    strItemsInfo += "|";
                strItemsInfo += _extraChargeItems[i].MakeExtraChargeItemInfo();
            }

            return strItemsInfo;
        }

        public string AgreementNumber
        {
            get { return _agreementNumber; }
            set { _agreementNumber = value; }
        }

        public string DailyRate
        {
            get { return _dailyRate; }
            set { _dailyRate = value; }
        }

        public string RentalDuration
        {
            get { return _rentalDuration; }
            set { _rentalDuration = value; }
        }

        public string InsuranceAmount
        {
            get { return _insuranceAmount; }
            set { _insuranceAmount = value; }
        }

        public string AllocatedMiles
        {
            get { return _allocatedMiles; }
            set { _allocatedMiles = value; }
        }

        public string MileRate
        {
            get { return _mileRate; }
            set { _mileRate = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string DriverLicenseNumber
        {
            get { return _driverLicenseNumber; }
            set { _driverLicenseNumber = value; }
        }

        public string RentalProgramType
        {
            get { return _rentalProgramType; }
            set { _rentalProgramType = value; }
        }

        public string PickupLocationName
        {
            get { return _pickupLocationName; }
            set { _pickupLocationName = value; }
        }

        public string PickupCity
        {
            get { return _pickupCity; }
            set { _pickupCity = value; }
        }

        public string PickupState
        {
            get { return _pickupState; }
            set { _pickupState = value; }
        }

        public string PickupCountryCode
        {
            get { return _pickupCountryCode; }
            set { _pickupCountryCode = value; }
        }

        public string PickupDatetime
        {
            get { return _pickupDatetime; }
            set { _pickupDatetime = value; }
        }

        public string ReturnLocation
        {
            get { return _returnLocation; }
            set { _returnLocation = value; }
        }

        public string ReturnCity
        {
            get { return _returnCity; }
            set { _returnCity = value; }
        }

        public string ReturnState
        {
            get { return _returnState; }
            set { _returnState = value; }
        }

        public string ReturnCountryCode
        {
            get { return _returnCountryCode; }
            set { _returnCountryCode = value; }
        }

        public string ReturnDatetime
        {
            get { return _returnDatetime; }
            set { _returnDatetime = value; }
        }

        public string TotalMiles
        {
            get { return _totalMiles; }
            set { _totalMiles = value; }
        }

        public string CustomerTaxID
        {
            get { return _customerTaxID; }
            set { _customerTaxID = value; }
        }

        /// <summary>
        /// The getter parses the stored string on every read, and the setter stores the Common
        /// conversion of the enum. The value read back is whatever
        /// Common.ParseStringToVehicleClassId makes of the stored text, including the empty string
        /// a new instance holds.
        /// </summary>
        public Const.VehicleClassId VehicleClassId
        {
            get { return Common.ParseStringToVehicleClassId(_vehicleClassId); }
            set { _vehicleClassId = Common.ParseVehicleClassIdToString(value); }
        }

        /// <summary>
        /// Stores and returns the caller's array reference itself, so elements changed after
        /// assignment appear in the next MakeAutoRentalInfo call.
        /// </summary>
        public ExtraChargeItem[] ExtraChargeItems
        {
            get { return _extraChargeItems; }
            set { _extraChargeItems = value; }
        }

        public string ExtraChargesAmount
        {
            get { return _extraChargesAmount; }
            set { _extraChargesAmount = value; }
        }
    }
}

/*
 * Collects optional fleet-card values and renders only the ones that are set, as KEY=value pairs
 * separated by U+001F. MakeFleetCard checks twelve fields in a fixed order. It appends a labelled
 * pair plus a separator for each non-empty field, then strips the single trailing separator.
 * Absent values leave no empty slot, so the output is keyed rather than positional.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A38237E3-6480-4A53-BB48-BE343386AE20")]
    public class FleetCard
    {
        string _odometer;
        string _vehicleNumber;
        string _jobNumber;
        string _driverId;
        string _employeeNumber;
        string _licenseNumber;
        string _jobId;
        string _departmentNumber;
        string _customerData;
        string _userId;
        string _vehicleId;
        string _fleetPromptCode;

	    /// <summary>
	    /// No field is initialized, so every value starts null and MakeFleetCard skips it until it
	    /// is set.
	    /// </summary>
	    public FleetCard()
	    {
	    }

        /// <summary>
        /// With Odometer "1200", DriverId "77" and everything else null or empty, the result is
        /// "ODOMETER=1200", U+001F, "DRIVERID=77". With nothing set it returns "". Values are
        /// copied unchanged, including any '=' or U+001F they contain.
        /// </summary>
        internal string MakeFleetCard()
        {
            string strFleetCard = "";
            // string.IsNullOrEmpty treats null and "" alike, so setting a property to either one
            // drops its pair entirely.
            if(!string.IsNullOrEmpty(_odometer))
            {
                strFleetCard += "ODOMETER=";
                strFleetCard += _odometer;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_vehicleNumber))
            {
                strFleetCard += "VEHICLENO=";
                strFleetCard += _vehicleNumber;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_jobNumber))
            {
                strFleetCard += "JOBNO=";
                strFleetCard += _jobNumber;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_driverId))
            {
                strFleetCard += "DRIVERID=";
                strFleetCard += _driverId;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_employeeNumber))
            {
                strFleetCard += "EMPLOYEENO=";
                strFleetCard += _employeeNumber;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_licenseNumber))
            {
                strFleetCard += "LICENSENO=";
                strFleetCard += _licenseNumber;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_jobId))
            {
                strFleetCard += "JOBID=";
                strFleetCard += _jobId;
                strFleetCard += "\u001F";
            }
            if (!string.IsNullOrEmpty(_departmentNumber))
            {
                strFleetCard += "DEPARTMENTNO=";
                strFleetCard += _departmentNumber;
                strFleetCard += "\u001F";
            }
            if(!string.IsNullOrEmpty(_customerData))
            {
                strFleetCard += "CUSTOMERDATA=";
                strFleetCard += _customerData;
                strFleetCard += "\u001F";
            }
            if (!string.IsNullOrEmpty(_userId))
            {
                strFleetCard += "USERID=";
                strFleetCard += _userId;
                strFleetCard += "\u001F";
            }
            if (!string.IsNullOrEmpty(_vehicleId))
            {
                strFleetCard += "VEHICLEID=";
                strFleetCard += _vehicleId;
                strFleetCard += "\u001F";
            }
            if (!string.IsNullOrEmpty(_fleetPromptCode))
            {
                strFleetCard += "FLEETPROMTPCODE=";
                strFleetCard += _fleetPromptCode;
                strFleetCard += "\u001F";
            }
            // Every appended pair ends with U+001F, so there is at most one trailing separator,
            // and removing that last character leaves separators only between pairs. An empty
            // string fails EndsWith and is returned unchanged.
            if (strFleetCard.EndsWith("\u001F"))
            {
                strFleetCard = strFleetCard.Substring(0,strFleetCard.Length-1);
            }

            return strFleetCard;
        }

        /// <summary>
        /// Each property is a plain accessor, and the order in which they are set has no effect,
        /// because MakeFleetCard always emits pairs in its own fixed order.
        /// </summary>
        public string Odometer
        {
            get { return _odometer; }
            set { _odometer = value;}
        }

        public string VehicleNumber
        {
            get { return _vehicleNumber; }
            set { _vehicleNumber = value; }
        }

        public string JobNumber
        {
            get { return _jobNumber; }
            set { _jobNumber = value; }
        }

        public string DriverId
        {
            get { return _driverId; }
            set { _driverId = value; }
        }

        public string EmployeeNumber
        {
            get { return _employeeNumber; }
            set { _employeeNumber = value; }
        }

        public string LicenseNumber
        {
            get { return _licenseNumber; }
            set { _licenseNumber = value; }
        }

        public string JobId
        {
            get { return _jobId; }
            set { _jobId = value; }
        }

        public string DepartmentNumber
        {
            get { return _departmentNumber; }
            set { _departmentNumber = value; }
        }

        public string CustomerData
        {
            get { return _customerData; }
            set { _customerData = value; }
        }

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string VehicleId
        {
            get { return _vehicleId; }
            set { _vehicleId = value; }
        }

        public string FleetPromptCode
        {
            get { return _fleetPromptCode; }
            set { _fleetPromptCode = value; }
        }
    }
}

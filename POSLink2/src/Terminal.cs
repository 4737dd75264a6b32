/*
 * Represents one connected terminal. It owns the communication setting, a Communication object, a
 * log, and one command-group object per area (transactions, batch, reports and so on), each
 * created with a reference back to this terminal. InitTerminalData builds these objects and resets
 * the multi-command state and the JSON flag; it runs again whenever POSLink2 reuses the terminal.
 * EndMultiCmdMode bundles the packages held in MultiCmdReqList into one framed multi-command
 * request, sends it and unpacks the reply into a MultiCmdResponse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace POSLink2
{
    [ComVisible(true)]
    [Guid("00CC9379-0433-4911-A27A-315C5408EE35")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Terminal
    {
        /// <summary>
        /// Created once with the terminal and never replaced by InitTerminalData; only its terminal
        /// link is refreshed there.
        /// </summary>
        private Log _log = new Log();
        private CommSetting.CommSetting _commSetting;
        private Transaction.Transaction _transaction;
        private Manage.Manage _manage;
        private Form.Form _form;
        private Device.Device _device;
        private FullIntegration.FullIntegration _fullIntegration;
        private Batch.Batch _batch;
        private Report.Report _report;
        private Ped.Ped _ped;
        private Payload.Payload _payload;
        private Communication _communication;
        private List<byte[]> _multiCmdReqList;
        /// <summary>
        /// 1 between BeginMultiCmdMode and EndMultiCmdMode, 0 otherwise; InMultiCmdMode returns it
        /// unchanged.
        /// </summary>
        private int _isMultiCmd;

        internal Log Log
        {
            get
            {
                return _log;
            }
        }

        internal Communication Communication
        {
            get
            {
                return _communication;
            }
            set
            {
                _communication = value;
            }
        }

        internal CommSetting.CommSetting CommSetting
        {
            get
            {
                return _commSetting;
            }
            set
            {
                _commSetting = value;
            }
        }

        internal int IsMultiCmd
        {
            get
            {
                return _isMultiCmd;
            }
        }

        /// <summary>
        /// Reset to false each time InitTerminalData runs.
        /// </summary>
        internal bool IsUseJson { set; get; }


        public Transaction.Transaction Transaction
        {
            get
            {
                return _transaction;
            }
        }

        public Batch.Batch Batch
        {
            get
            {
                return _batch;
            }
        }

        public Report.Report Report
        {
            get
            {
                return _report;
            }
        }

        public Manage.Manage Manage
        {
            get
            {
                return _manage;
            }
        }

        public Form.Form Form
        {
            get
            {
                return _form;
            }
        }

        public Device.Device Device
        {
            get
            {
                return _device;
            }
        }

        public FullIntegration.FullIntegration FullIntegration
        {
            get
            {
                return _fullIntegration;
            }
        }

        public Ped.Ped Ped
        {
            get
            {
                return _ped;
            }
        }

        public Payload.Payload Payload
        {
            get
            {
                return _payload;
            }
        }

        internal List<byte[]> MultiCmdReqList
        {
            get
            {
                return _multiCmdReqList;
            }
        }

        internal Terminal(CommSetting.CommSetting commSetting)
        {

            _commSetting = commSetting;
            InitTerminalData();

        }

        /// <summary>
        /// Replaces every command group, the Communication and the multi-command queue with new
        /// instances. References taken earlier, for example from terminal.Transaction, keep
        /// pointing at the old objects after a rerun.
        /// </summary>
        internal void InitTerminalData()
        {
            _transaction = new Transaction.Transaction(this);
            _manage = new Manage.Manage(this);
            _form = new Form.Form(this);
            _device = new Device.Device(this);
            _fullIntegration = new FullIntegration.FullIntegration(this);
            _batch = new Batch.Batch(this);
            _report = new Report.Report(this);
            _ped = new Ped.Ped(this);
            _payload = new Payload.Payload(this);

            _multiCmdReqList = new List<byte[]>();
            _isMultiCmd = 0;

            IsUseJson = false;

            _communication = new Communication(this);

            _log.SetTerminal(this);
        
        }

        /// <summary>
        /// Two settings match when the stored package name is non-empty and equal, or when the
        /// stored IP is non-empty and both IP and port are equal. For example, the same IP with
        /// port 10 against port 11 does not match. Only the stored setting's emptiness is tested.
        /// </summary>
        internal bool IsSame(CommSetting.CommSetting setting)
        {
            if (setting == null)
            {
                return false;
            }

            if (!String.IsNullOrEmpty(_commSetting._packageName) &&
                _commSetting._packageName == setting._packageName)
            {
                return true;
            }

            if (!String.IsNullOrEmpty(_commSetting._ip) &&
                _commSetting._ip == setting._ip &&
                _commSetting._port == setting._port)
            {
                return true;
            }

            return false;
        }

        public void Cancel()
        {
            // Acts on the current Communication; after InitTerminalData this is the newly created
            // object.
            _communication.SetCancelFlag(true);
            _communication.AbortTransAidl();
        }

        public int GetReportStatus()
        {
            return _communication.GetReportStatus();
        }

        public Int32 InMultiCmdMode()
        {
            return _isMultiCmd;
        }

        public void BeginMultiCmdMode()
        {
            _isMultiCmd = 1;
        }

        public ExecutionResult EndMultiCmdMode(out MultiCmdResponse multiCMDRsp)
        {
            // The mode is cleared first, so it is already off if sending later fails or throws.
            _isMultiCmd = 0;

            // send command list
            multiCMDRsp = new MultiCmdResponse();
            // The body is "M00", FS, "1.62", FS, then each queued package Base64-encoded and
            // followed by FS, with the last FS trimmed. With nothing queued, the body is "M00",
            // FS, "1.62".
            string requestStr = "";
            requestStr += "M00";
            requestStr += (char)28;
            requestStr += "1.62";
            requestStr += (char)28;
            for (int i = 0; i < _multiCmdReqList.Count; i++)
            {
                byte[] requestPackage = _multiCmdReqList[i];

                // The final byte of each queued package is left out of the encoding;
                // MultiCmdResponse.UnPack appends one byte back on the reply side.
                int length = requestPackage.Length - 1;
                byte[] requestBufferForUnPack = new byte[length];

                Array.Copy(requestPackage, requestBufferForUnPack, length);
                string requestStrForUnPack = "";
                requestStrForUnPack = Convert.ToBase64String(requestBufferForUnPack);
                requestStr += requestStrForUnPack;
                requestStr += (char)28;
            }
            requestStr = requestStr.Substring(0, requestStr.Length - 1);

            List<string> requesStringtList = new List<string>();

            // The body is cut into 4000-character pieces, with the count rounded up. A
            // 9500-character body gives packageCnt 3 and pieces of 4000, 4000 and 1500 characters.
            int packageCnt = requestStr.Length / 4000;
            if ((requestStr.Length % 4000) > 0)
            {
                packageCnt++;
            }

            for (int i = 0; i < packageCnt; i++)
            {
                string packageData = "";
                if (i == packageCnt - 1)
                {
                    packageData = requestStr.Substring(i * 4000, requestStr.Length - i * 4000);
                }
                else
                {
                    packageData = requestStr.Substring(i * 4000, 4000);
                }
                requesStringtList.Add(packageData);
            }

            List<byte[]> requestList = new List<byte[]>();

            for (int i = 0; i < requesStringtList.Count; i++)
            {
                string singleRequest = "";
                singleRequest += (char)2;
                // Each frame is STX, a three-digit count of frames still to follow, FS, the piece,
                // then ETX. For three frames the counts are "002", "001" and "000".
                singleRequest += (packageCnt - i - 1).ToString("D3");
                singleRequest += (char)28;
                singleRequest += requesStringtList[i];
                singleRequest += (char)3;

                // The LRC covers everything after STX up to and including ETX. Every character
                // here is ASCII, so UTF-8 yields one byte per character.
                byte[] requestBufferForUnPack = Encoding.GetEncoding("utf-8").GetBytes(singleRequest.Substring(1, singleRequest.Length - 1));

                byte lrc = Common.CreateLrc(requestBufferForUnPack);

                // The final buffer is STX, the LRC-covered bytes, then the LRC byte.
                byte[] requestBuffer = new byte[requestBufferForUnPack.Length + 2];

                requestBuffer[0] = 2;
                Array.Copy(requestBufferForUnPack, 0, requestBuffer, 1, requestBufferForUnPack.Length);
                requestBuffer[requestBufferForUnPack.Length + 1] = lrc;
                requestList.Add(requestBuffer);
            }

            List<byte[]> _multiCmdRspList = new List<byte[]>();

            ExecutionResult result = _communication.DoMultiCmdProcess(requestList, out _multiCmdRspList);

            // The reply is unpacked only on success. On failure the caller still gets a non-null
            // MultiCmdResponse whose fields are null.
            if (result.GetErrorCode() == CTMS_ERROR.CTMS_EXEC_SUCCESS)
            {
                multiCMDRsp.UnPack(_multiCmdRspList);
            }

            // The queue is emptied whether or not the exchange succeeded, so a failed batch is not
            // resent by the next EndMultiCmdMode.
            _multiCmdReqList = new List<byte[]>();

            return result;
        }

    }
}

/*
 * Exposes terminal management commands to COM and .NET callers. Each public Manage method builds a
 * request's wire frame. If the shared Terminal is in multi-command mode, the frame is appended to
 * the Terminal's list; otherwise it is sent through Terminal.Communication.DoProcess, and the
 * first reply is unpacked into a fresh response object only when the call reports
 * ErrorCode.Normal. UpdateResourceFile differs: it may first query the terminal through
 * GetTerminalInfo, then choose between multi-frame binary packing and JSON packing with a package
 * size derived from that reply. The request classes below build STX-framed, FS-separated strings
 * that end in one LRC byte, and SaveSignature writes signature text to a uniquely named file on
 * disk.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using POSLink2.Const;
using System.IO;
using System.Text;


namespace POSLink2.Manage
{
    /// <summary>
    /// Registered for COM with a fixed GUID and an AutoDual class interface. The constructor is
    /// internal, so instances are created only inside the library, always with a Terminal supplied.
    /// </summary>
    [ComVisible(true), Guid("12DD56FC-4AFC-4F71-9C48-A6A8949CD03D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Manage
    {
        /// <summary>
        /// Every command method reads this terminal's IsMultiCmd flag, MultiCmdReqList,
        /// Communication object and, in UpdateResourceFile, IsUseJson and Log. Requests queued by
        /// any method therefore land on the same list.
        /// </summary>
        private Terminal _terminal;

        internal Manage(Terminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary>
        /// Sends a file-check request built from CheckFileReq. The queue-or-send pattern here is
        /// repeated by nearly every command method below.
        /// </summary>
        public ExecutionResult CheckFile(CheckFileReq request, out CheckFileRsp response)
        {
            // The out parameter is assigned before any branch, so it is always set. In the queued
            // path it stays an empty CheckFileRsp.
            response = new CheckFileRsp();
            List<byte[]> request_list = new List<byte[]>();
            // Only the exact value 1 switches to queuing. The packed frame is appended to the
            // terminal's shared list, nothing is sent from this call, and null is returned, so
            // callers must check for null before calling GetErrorCode.
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            // DoProcess sends the one-frame list and fills response_list. Element 0 is read only
            // after a Normal result; any other result is returned with the response left empty.
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same queue-or-send flow as CheckFile, carrying a DeleteImageReq frame built from
        /// ImageName.
        /// </summary>
        public ExecutionResult DeleteImage(DeleteImageReq request, out DeleteImageRsp response)
        {
            response = new DeleteImageRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow. The frame carries the upload flag, host reference, EDC type, timeout and
        /// continuous-screen fields in that fixed order.
        /// </summary>
        public ExecutionResult DoSignature(DoSignatureReq request, out DoSignatureRsp response)
        {
            response = new DoSignatureRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Takes no request argument: a default GetSafParametersReq is built here, so the frame
        /// always holds that request's default contents. Otherwise the flow matches CheckFile.
        /// </summary>
        public ExecutionResult GetSafParameters(out GetSafParametersRsp response)
        {
            GetSafParametersReq request = new GetSafParametersReq();
            
            response = new GetSafParametersRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// A default GetSignatureReq is created internally, so callers supply only the out
        /// response. Queued mode returns null before anything is sent.
        /// </summary>
        public ExecutionResult GetSignature(out GetSignatureRsp response)
        {
            GetSignatureReq request = new GetSignatureReq();

            response = new GetSignatureRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow, with the caller's GetVariableReq packed as the single frame.
        /// </summary>
        public ExecutionResult GetVariable(GetVariableReq request, out GetVariableRsp response)
        {
            response = new GetVariableRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Builds a default InitReq. In multi-command mode this only adds the frame to the shared
        /// list and returns null.
        /// </summary>
        public ExecutionResult Init(out InitRsp response)
        {
            InitReq request = new InitReq();

            response = new InitRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow, carrying the caller's InputAccountReq. The reply is unpacked only on a Normal
        /// result.
        /// </summary>
        public ExecutionResult InputAccount(InputAccountReq request, out InputAccountRsp response)
        {
            response = new InputAccountRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Builds a default RebootReq. In queued mode the frame is only added to the list and
        /// nothing reaches the terminal from this call.
        /// </summary>
        public ExecutionResult Reboot(out RebootRsp response)
        {
            RebootReq request = new RebootReq();
            
            response = new RebootRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow for a ReprintReq supplied by the caller.
        /// </summary>
        public ExecutionResult Reprint(ReprintReq request, out ReprintRsp response)
        {
            response = new ReprintRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Builds a default ResetMsrReq with no caller input and follows the same queue-or-send
        /// flow.
        /// </summary>
        public ExecutionResult ResetMsr(out ResetMsrRsp response)
        {
            ResetMsrReq request = new ResetMsrReq();

            response = new ResetMsrRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Builds a default ResetReq. As elsewhere, a non-Normal result leaves the new ResetRsp
        /// empty.
        /// </summary>
        public ExecutionResult Reset(out ResetRsp response)
        {
            ResetReq request = new ResetReq();
            
            response = new ResetRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow, packing the caller's SetSafParametersReq.
        /// </summary>
        public ExecutionResult SetSafParameters(SetSafParametersReq request, out SetSafParametersRsp response)
        {
            response = new SetSafParametersRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow, packing the caller's SetVariableReq.
        /// </summary>
        public ExecutionResult SetVariable(SetVariableReq request, out SetVariableRsp response)
        {
            response = new SetVariableRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }
        /// <summary>
        /// Same flow, packing the caller's TokenAdministrativeReq.
        /// </summary>
        public ExecutionResult TokenAdministrative(TokenAdministrativeReq request, out TokenAdministrativeRsp response)
        {
            response = new TokenAdministrativeRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }

        /// <summary>
        /// Unlike the other commands, this method never consults IsMultiCmd and always talks to the
        /// terminal. In the binary branches it unpacks the last reply rather than the first,
        /// because request.Pack here returns a whole list of frames.
        /// </summary>
        public ExecutionResult UpdateResourceFile(UpdateResourceFileReq request, out UpdateResourceFileRsp response)
        {
            ExecutionResult execution_result = null;
            response = new UpdateResourceFileRsp();
            List<byte[]> request_list = new List<byte[]>();
            object[] jobj_request_list = null;

            List<byte[]> response_list = new List<byte[]>();
            List<Response> jobj_respons_list = new List<Response>();

            // Binary mode first probes the terminal, because the probe's reply decides whether the
            // file goes out as binary frames or through the JSON path.
            if (!_terminal.IsUseJson)
            {
                Log log = _terminal.Log;
                GetUpdateFileInfoRsp updateFileInfoRsp = null;
                // GetTerminalInfo always sends immediately, even in multi-command mode. Its result
                // is then replaced by the result of whichever send follows.
                execution_result = GetTerminalInfo(out updateFileInfoRsp);
                if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                {
                    // Any response code other than 000000 takes the binary path with the request's
                    // own framing.
                    if (updateFileInfoRsp == null || updateFileInfoRsp.responseCode != "000000")
                    {
                        request_list = request.Pack();
                        response_list = null;
                        execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
                        // response_list was set to null just above, so it is read only after
                        // DoProcess reports Normal. Unpacking uses the final element of the list.
                        if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                            response.UnPack(response_list[response_list.Count - 1]);
                    }
                    else if (updateFileInfoRsp.responseCode == "000000")
                    {
                        // Stays 0 only if MaxPackageSize fails to parse. That is the only way the
                        // later checks see a non-positive size.
                        int packageSize = 0;

                        try
                        {
                            // Uses integer arithmetic. MaxPackageSize 4096 gives 4096/4*3-200 =
                            // 2872. A value of 1200 gives 700 and is raised to the floor of 1000,
                            // as is any negative input such as -4000, which gives -3200.
                            packageSize = (int.Parse(updateFileInfoRsp.MaxPackageSize) / 4 * 3) - 200;
                            if (packageSize < 1000)
                                packageSize = 1000;

                        }
                        catch (Exception)
                        {
                            // A parse failure is logged and swallowed, and execution continues
                            // with size 0.
                            log.WriteLog(Common.LogTypeEnum.ERROR, "Package size is not a integer.");
                        }
                        // With size 0 a second error is logged, and request.PackageSize keeps
                        // whatever value it already had.
                        if (packageSize <= 0)
                            log.WriteLog(Common.LogTypeEnum.ERROR, "Package size is 0.");

                        if (packageSize > 0)
                            request.PackageSize = packageSize;

                        // This branch packs and sends JSON objects even though IsUseJson is false.
                        // The final reply object replaces the response created at the top.
                        jobj_request_list = request.PackJson();
                        jobj_respons_list = null;
                        execution_result = _terminal.Communication.DoJsonProcess(jobj_request_list, out jobj_respons_list);
                        // The cast takes the last element of the JSON reply list as an
                        // UpdateResourceFileRsp. On a non-Normal result the original empty
                        // response is kept.
                        if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                            response = (UpdateResourceFileRsp)jobj_respons_list[jobj_respons_list.Count - 1];
                    }
                }//Getting Update File Info
                else
                {
                    // If the terminal-info query itself fails, the file is still sent as binary
                    // frames, and the query's error is overwritten by this send's result.
                    request_list = request.Pack();
                    response_list = null;
                    execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
                    if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                        response.UnPack(response_list[response_list.Count - 1]);
                }
            }
            else
            {
                // JSON mode skips the probe entirely and uses whatever PackageSize the caller set
                // on the request.
                jobj_request_list = request.PackJson();
                jobj_respons_list = null;
                execution_result = _terminal.Communication.DoJsonProcess(jobj_request_list, out jobj_respons_list);
                if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                    response = (UpdateResourceFileRsp)jobj_respons_list[jobj_respons_list.Count - 1];
            }
            return execution_result;
        }

        /// <summary>
        /// Same queue-or-send flow, packing the caller's VasPushDataReq.
        /// </summary>
        public ExecutionResult VasPushData(VasPushDataReq request, out VasPushDataRsp response)
        {
            response = new VasPushDataRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }

        /// <summary>
        /// Same queue-or-send flow, packing the caller's VasSetMerchantParametersReq.
        /// </summary>
        public ExecutionResult VasSetMerchantParameters(VasSetMerchantParametersReq request, out VasSetMerchantParametersRsp response)
        {
            response = new VasSetMerchantParametersRsp();
            List<byte[]> request_list = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
                request_list.Add(request.Pack());

            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }

        /// <summary>
        /// Sends a GetTerminalInfoReq and reads the first reply into a GetUpdateFileInfoRsp, whose
        /// responseCode and MaxPackageSize drive UpdateResourceFile. The response is never null on
        /// return, even when the send fails.
        /// </summary>
        private ExecutionResult GetTerminalInfo(out GetUpdateFileInfoRsp response)
        {
            GetTerminalInfoReq request = new GetTerminalInfoReq();

            response = new GetUpdateFileInfoRsp();
            List<byte[]> request_list = new List<byte[]>();
            request_list.Add(request.Pack());
            List<byte[]> response_list = new List<byte[]>();
            ExecutionResult execution_result = _terminal.Communication.DoProcess(request_list, out response_list);
            if (execution_result.GetErrorCode() == ErrorCode.Normal) //請求指令 ioctrl為0
                response.UnPack(response_list[0]);
            return execution_result;
        }

        /// <summary>
        /// Writes the signature text to a new file named from the current local time as 14 digits
        /// (yyyyMMddHHmmss) and returns the bare file name through signatureFileName. Returns false
        /// when a supplied directory is missing or the write throws.
        /// </summary>
        public bool SaveSignature(string path, string signature, out string signatureFileName)
        {
            signatureFileName = "";
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            string originFileName = "";
            // With no path, files go to img\receipt relative to the current working directory, and
            // both folders are created when absent. The backslash separators are literal.
            if (String.IsNullOrEmpty(path))
            {
                System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo("img");
                System.IO.DirectoryInfo directoryInfo1 = new System.IO.DirectoryInfo("img\\receipt");
                if (!directoryInfo.Exists)
                    directoryInfo.Create();
                if (!directoryInfo1.Exists)
                    directoryInfo1.Create();
                fileName = "img\\receipt\\" + fileName;
            }
            else
            {
                System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);
                if (!directoryInfo.Exists)
                    return false;
                // originFileName keeps the bare name for the return value, while fileName becomes
                // the full path.
                originFileName = fileName;
                fileName = System.IO.Path.Combine(path, fileName);
            }
            string newName = "";
            string originNewName = "";
            // Collision suffixes work like this: if T exists the loop tries T_0, then T_1, and so
            // on. Each try is built from the unsuffixed prefix, and the full path and bare name
            // are updated in step.
            originNewName = fileName + "_";
            newName = originFileName + "_";
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            int i = 0;
            while (fileInfo.Exists)
            {
                fileName = originNewName + i.ToString();
                originFileName = newName + i.ToString();
                fileInfo = new System.IO.FileInfo(fileName);
                i++;
            }

            try
            {
                System.IO.FileStream fs = fileInfo.Create();
                // UTF8Encoding(true) only affects GetPreamble, so GetBytes writes the text with no
                // byte-order mark.
                byte[] writetype = new System.Text.UTF8Encoding(true).GetBytes(signature);
                fs.Write(writetype, 0, writetype.Length);
                fs.Close();
                // In the default-folder case the name is cut after the last backslash of the full
                // path; for example, img\receipt\T_0 yields T_0.
                if (String.IsNullOrEmpty(path))
                {
                    int index = fileName.LastIndexOf("\\");
                    if (index >= 0)
                        signatureFileName = fileName.Substring(index + 1, fileName.Length - index - 1);
                    else
                        signatureFileName = fileName;
                }
                else
                {
                    // With a custom path, originFileName has no directory part, so the search
                    // normally finds no backslash and the bare name is returned as is.
                    int index = originFileName.LastIndexOf("\\");
                    if (index >= 0)
                        signatureFileName = originFileName.Substring(index + 1, originFileName.Length - index - 1);
                    else
                        signatureFileName = originFileName;

                }

            }
            catch (Exception)
            {
                // Any failure while creating or writing the file is reported only as false, and
                // signatureFileName stays empty.
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Holds the Apple Pay VAS merchant settings as strings and derives from VasSpecificData.
    /// MakeApplePayVas is internal, so only library code turns these settings into the wire string.
    /// </summary>
    [ComVisible(true), Guid("6F353179-83E9-4430-BC40-D91179A4207B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ApplePayVas : VasSpecificData
    {
        //變數存放區
        private string _merchantId;
        private string _urlMode;
        private string _url;

        //---------------ApplePayVas物件屬性------------------
        /// <summary>
        /// Description: Merchant ID
        /// Format：
        /// </summary>
        public string MerchantId
        {
            set { _merchantId = value; }
            get { return _merchantId; }
        }
        /// <summary>
        /// Description: Embedded URL Configuration Mode. 
        /// Format：「0 – HTTPS」「1 – WSS」（0 or 1）
        /// </summary>
        public string UrlMode
        {
            set { _urlMode = value; }
            get { return _urlMode; }
        }
        /// <summary>
        /// Description: Embedded URL custom domain name
        /// Format：
        /// </summary>
        public string Url
        {
            set { _url = value; }
            get { return _url; }
        }

        //Constructor
        public ApplePayVas()
        {
            // All three fields start empty, so the getters return empty strings until a caller
            // sets them.
            _merchantId = "";
            _urlMode = "";
            _url = "";
        }

        /// <summary>
        /// Joins MerchantId, UrlMode and Url in that order with the 0x1F unit separator. For
        /// example, M, 1 and an empty Url give M, 0x1F, 1, 0x1F, and that string is then passed to
        /// Common.RemoveUslessSeparator with 0x1F as its separator argument.
        /// </summary>
        internal string MakeApplePayVas()
        {
            string strOrigin = "";

            strOrigin += MerchantId;
            strOrigin += "\u001F";
            strOrigin += UrlMode;
            strOrigin += "\u001F";
            strOrigin += Url;

            string strRemove = "";

            strRemove += "\u001F";

            strOrigin = Common.RemoveUslessSeparator(strOrigin, strRemove);

            return strOrigin;
        }
    }
    /// <summary>
    /// Request for command code A38, carrying a single file-name field.
    /// </summary>
    [ComVisible(true), Guid("291CA9CB-A5CA-4962-A91D-C715CFAC539E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CheckFileReq : Request
    {
        //變數存放區
        private string _fileName;

        //---------------Request物件屬性--------------------
        /// <summary>
        /// Description: Bitmap file name(Ex:CheckFile.bmp)
        /// Format：s(50)
        /// </summary>
        public string FileName
        {
            set { _fileName = value; }
            get { return _fileName; }
        }
        
        //COM用建構子，請勿私自添加參數
        public CheckFileReq()
        {
            _fileName = "";
        }
        
        /// <summary>
        /// Builds STX, the command code, FS, the literal 1.62, FS, the file name and ETX. It then
        /// frames this as 0x02, followed by the UTF-8 bytes of everything after STX, followed by
        /// one LRC byte that Common.CreateLrc computes over those bytes, ETX included.
        /// </summary>
        internal byte[] Pack()
        {
            
            string requestStr = "";
            requestStr += Common.STX; 
            requestStr += "A38";
            requestStr += Common.FS;
            requestStr += "1.62";
            requestStr += Common.FS;
            
            requestStr += _fileName;
            requestStr += Common.ETX;
            // Substring(1) drops the STX character, so STX is left out of both the encoded payload
            // and the LRC. Because the encoding is UTF-8, a non-ASCII file name adds more than one
            // byte per character.
            byte[] send_data = System.Text.Encoding.GetEncoding("utf-8").GetBytes(requestStr.Substring(1, (requestStr.Length-1))); //STX不需LRC計算
            byte LRC = Common.CreateLrc(send_data);
            // The frame needs two extra bytes: index 0 holds the hard-coded 0x02 and the last
            // index holds the LRC. A payload of n bytes therefore yields an n+2 byte frame; for
            // example, 10 bytes become 12.
            byte[] request_data = new byte[send_data.Length + 2];
            request_data[0] = 0x02;
            System.Array.Copy(send_data, 0, request_data, 1, send_data.Length);
            request_data[send_data.Length + 1] = LRC;
            return request_data;
        }
        
    }

    /// <summary>
    /// Uses the same framing as CheckFileReq, with command code A22 and the image name as its only
    /// field.
    /// </summary>
    [ComVisible(true), Guid("81C2B8C5-0E2A-408C-ABE5-0CF44880AC92")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeleteImageReq : Request
    {
        //變數存放區
        private string _imageName;

        //---------------Request物件屬性--------------------
        /// <summary>
        /// Description: 圖檔名稱(Ex:DeleteImage.jpg,檔名若有重複可只填檔名,副檔名可不填)
        /// Format：N(50)
        /// </summary>
        public string ImageName
        {
            set { _imageName = value; }
            get { return _imageName; }
        }
        
        //COM用建構子，請勿私自添加參數
        public DeleteImageReq()
        {
            _imageName = "";
        }
        
        internal byte[] Pack()
        {
            
            string requestStr = "";
            requestStr += Common.STX; 
            requestStr += "A22";
            requestStr += Common.FS;
            requestStr += "1.62";
            requestStr += Common.FS;
            
            requestStr += _imageName;
            requestStr += Common.ETX;
            byte[] send_data = System.Text.Encoding.GetEncoding("utf-8").GetBytes(requestStr.Substring(1, (requestStr.Length-1))); //STX不需LRC計算
            byte LRC = Common.CreateLrc(send_data);
            byte[] request_data = new byte[send_data.Length + 2];
            request_data[0] = 0x02;
            System.Array.Copy(send_data, 0, request_data, 1, send_data.Length);
            request_data[send_data.Length + 1] = LRC;
            return request_data;
        }
        
    }

    /// <summary>
    /// Request for command code A20 with five FS-separated fields, whose positions carry their
    /// meaning on the wire.
    /// </summary>
    [ComVisible(true), Guid("4927875B-AF04-4440-8664-3FA7F16F3F7D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoSignatureReq : Request
    {
        //變數存放區
        private string _uploadFlag;
        private string _hRefNum;
        private string _edcType;
        private string _timeout;
        private string _continuousScreen;

        //---------------Request物件屬性--------------------
        /// <summary>
        /// Description: 支援以下功能：
        /// Default 0
        /// Format：N1
        /// </summary>
        public string UploadFlag
        {
            set { _uploadFlag = value; }
            get { return _uploadFlag; }
        }
        /// <summary>
        /// Description: HostReference Number
        /// Format：N7
        /// </summary>
        public string HRefNum
        {
            set { _hRefNum = value; }
            get { return _hRefNum; }
        }
        /// <summary>
        /// Description: EDC Type:
        /// Ref EdcType.
        /// Default is 0001 = Credit
        /// Format：N4
        /// </summary>
        public global::POSLink2.Const.EdcType EdcType
        {
            // EdcType is stored as the string form from Common.ParseEdcTypeToString and converted
            // back on read, so Pack writes the string directly.
            set { _edcType = Common.ParseEdcTypeToString(value); }
            get { return Common.ParseStringToEdcType(_edcType); }
        }
        /// <summary>
        /// Description: 逾時時間,單位:秒,default：60(1min),最大為 3600(1hr)。
        /// Format：N..4
        /// </summary>
        public string Timeout
        {
            set { _timeout = value; }
            get { return _timeout; }
        }
        /// <summary>
        /// Description: Y - Enable Continuous Screen Mode.
        /// N – Disable Continuous Screen Mode (Default).
        /// Format：Y/N
        /// </summary>
        public string ContinuousScreen
        {
            set { _continuousScreen = value; }
            get { return _continuousScreen; }
        }
        
        //COM用建構子，請勿私自添加參數
        public DoSignatureReq()
        {
            // _edcType is not set here, so it stays null until EdcType is assigned. String
            // concatenation in Pack then adds nothing for it, leaving that field empty.
            _uploadFlag = "";
            _hRefNum = "";
            _timeout = "";
            _continuousScreen = "";
        }
        
        internal byte[] Pack()
        {
            
            string requestStr = "";
            requestStr += Common.STX; 
            requestStr += "A20";
            requestStr += Common.FS;
            requestStr += "1.62";
            requestStr += Common.FS;
            
            // Empty fields still get their FS separator, so the field count stays fixed. For
            // example, setting only Timeout to 60 gives three FS characters before 60 and one
            // after it.
            requestStr += _uploadFlag;
            requestStr += Common.FS;
            requestStr += _hRefNum;
            requestStr += Common.FS;
            requestStr += _edcType;
            requestStr += Common.FS;
            requestStr += _timeout;
            requestStr += Common.FS;
            requestStr += _continuousScreen;
            requestStr += Common.ETX;
            byte[] send_data = System.Text.Encoding.GetEncoding("utf-8").GetBytes(requestStr.Substring(1, (requestStr.Length-1))); //STX不需LRC計算
            byte LRC = Common.CreateLrc(send_data);
            byte[] request_data = new byte[send_data.Length + 2];
            request_data[0] = 0x02;
            System.Array.Copy(send_data, 0, request_data, 1, send_data.Length);
            request_data[send_data.Length + 1] = LRC;
            return request_data;
        }
        
    }
}

/*
 * Runs request and response exchanges with a terminal over whichever transport the terminal's
 * CommSetting selects. The constructor picks either a PlCommunication subclass (TCP, SSL, HTTP,
 * HTTPS or customer-defined) or an AidlCommunication. The three Do*Process methods then drive that
 * object through connect, send, receive, ReceiveEot and close. Replies go back through an out
 * list, and one shared ExecutionResult carries the outcome code. Status-report messages that
 * arrive between real replies are parsed into _reportStatus and _isReportStatusReturn, and
 * GetReportStatus hands each one out once.
 */
using System;
using POSLink2.CommSetting;
using POSLink2.Manage;

namespace POSLink2
{
    /// <summary>
    /// Each instance is bound to one Terminal for its life. The chosen transport and the
    /// ExecutionResult are reused by every call made on the instance.
    /// </summary>
    internal class Communication
    {
        /// <summary>
        /// Last status value parsed from a status-report message. It is -1 until one arrives and
        /// only counts while _isReportStatusReturn is true.
        /// </summary>
        private int _reportStatus;
        /// <summary>
        /// Set when a new status is parsed and cleared by GetReportStatus, so each status can be
        /// read once.
        /// </summary>
        private bool _isReportStatusReturn;
        /// <summary>
        /// One result object, created in initVar, is changed and returned by every Do*Process call.
        /// A result a caller kept from an earlier call therefore changes on the next call.
        /// </summary>
        private ExecutionResult _executionResult;

        private CommSetting.CommSetting _commSetting;
        private Terminal _terminal;

        /// <summary>
        /// Set for TCP, SSL, HTTP, HTTPS and customer settings and null for AIDL settings.
        /// DoJsonProcess, DoMultiCmdProcess and the non-AIDL branch of DoProcess are the paths that
        /// use it.
        /// </summary>
        private PlCommunication _plCommunication;
        /// <summary>
        /// Set only for settings whose direct base type is AidlSetting; null otherwise.
        /// </summary>
        private AidlCommunication _aidlCommunication;
        

        /// <summary>
        /// Runs first in the constructor, so the status flag starts cleared and a fresh
        /// ExecutionResult exists before any Do*Process call writes to it.
        /// </summary>
        private void initVar()
        {
            _commSetting = null;
            _reportStatus = -1;
            _isReportStatusReturn = false;
            _executionResult = new ExecutionResult();
        }

        private enum CommTypeEnum
        {
            TCP, SSL, HTTP, HTTPS, CustomerComm, AIDL
        };

        /// <summary>
        /// Forwards to the PL transport's Cancel. It does nothing for AIDL settings, because
        /// _plCommunication is null then; AIDL transfers are stopped through AbortTransAidl
        /// instead.
        /// </summary>
        internal void SetCancelFlag(bool cancelFlag)
        {
            if (null != _plCommunication)
            {
                _plCommunication.Cancel();
            }
        }

        /// <summary>
        /// Counterpart of SetCancelFlag for the AIDL transport. It is a no-op for every other
        /// setting type.
        /// </summary>
        internal void AbortTransAidl()
        {
            if (null != _aidlCommunication)
            {
                _aidlCommunication.AbortTransAidl();
            }
        }

        /// <summary>
        /// Chooses one transport. TCP, SSL, HTTP and HTTPS are matched by exact runtime type, so a
        /// subclass of TcpSetting, for example, matches none of them. Customer and AIDL settings
        /// are matched by their immediate base type, so only direct subclasses of
        /// CustomerCommSetting or AidlSetting match. When nothing matches, both transport fields
        /// stay null.
        /// </summary>
        internal Communication(Terminal terminal)
        {
            initVar();
            _commSetting = terminal.CommSetting;
            _terminal = terminal;
            if (_commSetting.GetType() == typeof(global::POSLink2.CommSetting.TcpSetting))
            {
                _plCommunication = new PlTcp(terminal);
            }
            else if (_commSetting.GetType() == typeof(global::POSLink2.CommSetting.SslSetting))
            {
                _plCommunication = new PlSsl(terminal);
            }
            else if (_commSetting.GetType() == typeof(global::POSLink2.CommSetting.HttpSetting))
            {
                _plCommunication = new PlHttp(terminal);
            }
            else if (_commSetting.GetType() == typeof(global::POSLink2.CommSetting.HttpsSetting))
            {
                _plCommunication = new PlHttps(terminal);
            }
            else if (_commSetting.GetType().BaseType == typeof(global::POSLink2.CommSetting.CustomerCommSetting))
            {
                _plCommunication = new PlExtraCommunication(terminal);
            }
            else if(_commSetting.GetType().BaseType == typeof(global::POSLink2.CommSetting.AidlSetting))
            {
                _aidlCommunication = new AidlCommunication(terminal);
            }
        }

        /// <summary>
        /// Returns the pending status once, then -1 until another status report is parsed. For
        /// example, a report carrying 3 makes the first call return 3 and the next return -1.
        /// Before any report arrives the result is also -1.
        /// </summary>
        internal int GetReportStatus()
        {
            if (_isReportStatusReturn)
            {
                _isReportStatusReturn = false;
                return _reportStatus;
            }
            return -1;
        }

        /// <summary>
        /// Returns false for a null setting. A non-empty _packageName is accepted at once, without
        /// looking at address or port. Otherwise an address and a non-negative port are required,
        /// except for direct subclasses of CustomerCommSetting, which pass without them. A host
        /// name is resolved through DNS and _ip is overwritten with the first resolved address, so
        /// this check changes the setting object.
        /// </summary>
        internal static bool IsCommSettingLegal(CommSetting.CommSetting setting)
        {
            if (null == setting)
            {
                return false;
            }
            if (!String.IsNullOrEmpty(setting._packageName))
            {
                return true;
            }
            // With no address or a negative port, only customer settings get past this point. They
            // then skip the block below and return true.
            if (null == setting._ip || setting._port < 0)
            {
                if(setting.GetType().BaseType != typeof(CustomerCommSetting))
                {
                    return false;
                }
            }
            if (null != setting._ip && setting._port >= 0)
            {
                string[] ip_s = setting._ip.Split('.');
                if (ip_s.Length != 4)
                {
                    try
                    {
                        // Any lookup failure makes the setting illegal. This includes an empty
                        // address list, which throws at index 0 and is caught below.
                        System.Net.IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry(setting._ip);
                        setting._ip = ipHostEntry.AddressList[0].ToString();
                    }
                    catch (Exception)
                    {
                         return false;
                    }
                }
                else
                { 
                    bool b = true;
                    // Each of the four parts must be all digits. For "10.0.0.x" the fourth part
                    // fails, so the whole string is treated as a host name and resolved like any
                    // other name.
                    for (int i = 0; i < 4; i++)
                    {
                        System.Text.RegularExpressions.Regex rexNum = new System.Text.RegularExpressions.Regex(@"^[0-9]\d*$");
                        if (!rexNum.IsMatch(ip_s[i]))
                        {
                            b = false;
                            break;
                        }
                    }
                    if (!b)
                    {
                        try
                        {
                            System.Net.IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry(setting._ip);
                            setting._ip = ipHostEntry.AddressList[0].ToString();
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached for resolved names, four-part numeric addresses, and customer settings
            // without address or port.
            return true;
        }

#region DoProcess: For Pos
        /// <summary>
        /// Sends each request message in order and collects one reply per message, stopping early
        /// when a reply carries a non-zero code. AIDL settings go through AidlCommunication as
        /// strings; all others open, use and close a PL connection per message. Returns the shared
        /// ExecutionResult: Ok when the loop ends, which includes an empty list giving Ok with no
        /// replies, or else the first error met.
        /// </summary>
        internal ExecutionResult DoProcess(System.Collections.Generic.List<byte[]> requestMessage, out System.Collections.Generic.List<byte[]> responseMessage)
        {
            // Log housekeeping runs at the start of each call, before anything is written for this
            // exchange.
            _terminal.Log.RemoveLogAsDays();
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------Start---------------------------");
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "POSLink dll version: V1.06.00");
            // Allocated before any check, so the out list is empty rather than null on every early
            // return.
            responseMessage = new System.Collections.Generic.List<byte[]>(0);

            // A _timeout of 0 or below means waiting up to Int32.MaxValue. For example, -1 gives
            // 2147483647, while 30000 is passed through unchanged.
            int timeout = Int32.MaxValue;
            if (_commSetting._timeout > 0)
            {
                timeout = _commSetting._timeout;
            }

            // A null list is an error here, but an empty list is not.
            if (null == requestMessage)
            {
                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Pack Request Error");
                _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                _executionResult.SetErrorCode(ExecutionResult.Code.PackRequestError);
                return _executionResult;
            }
            for (int i = 0; i < requestMessage.Count; i++)
            {
                byte[] recv = null;

                // Chosen per message from the setting's direct base type, the same test the
                // constructor uses. So this branch runs exactly when _aidlCommunication was
                // created.
                if (_commSetting.GetType().BaseType == typeof(AidlSetting))
                {
#region AIDL
                    try
                    {
                        _terminal.Log.ConvertMessage(requestMessage[i], Log.ConvertMessageTypeEnum.Send);
                        // Request bytes are decoded as UTF-8 for the string-based AIDL call. The
                        // reply is turned back into bytes with ISO-8859-1 below, which maps each
                        // character up to U+00FF to one byte.
                        string sendMsg = System.Text.Encoding.UTF8.GetString(requestMessage[i]);

                        string result = _aidlCommunication.DoTrans(sendMsg);

                        recv = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(result);


                        _terminal.Log.ConvertMessage(recv, Log.ConvertMessageTypeEnum.Receive);

                        if (null == recv)
                        {
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataError);
                            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                            _plCommunication.Close();
                            return _executionResult;
                        }

                        // Status-report test, shared with the PL branch. The message must be
                        // longer than 8 bytes, split on the 0x1C field separator into more than
                        // five fields, and have A35 as its second field.
                        if (null != recv && recv.Length > 8)
                        {
                            string strRecv = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(recv);
                            string[] terminal_s = strRecv.Split('\u001C');
                            if (terminal_s.Length > 5)
                            {
                                if (terminal_s[1] == "A35")
                                {
                                    // The last two characters of the sixth field are cut off
                                    // before parsing. In this branch any exception, such as a
                                    // field shorter than two characters, falls to the catch below
                                    // and ends the call as UnknownError.
                                    terminal_s[5] = terminal_s[5].Substring(0, terminal_s[5].Length - 2);
                                    if (String.IsNullOrEmpty(terminal_s[5]))
                                    {
                                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Report Status is invalid.");
                                    }
                                    else if (terminal_s[5].Length > 9)
                                    {
                                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Report Status is invalid.");
                                    }
                                    else if (isStringCanChangeToInt(terminal_s[5]))
                                    {
                                        // Only 1 to 9 ASCII digits reach this parse, so it cannot
                                        // overflow: the largest such value, 999999999, is below
                                        // Int32.MaxValue (2147483647).
                                        _reportStatus = Int32.Parse(terminal_s[5]);
                                        _isReportStatusReturn = true;
                                    }
                                    else
                                    {
                                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Report Status is invalid.");
                                    }
                                    // In the AIDL branch a status report is not stored as a reply.
                                    // The loop moves on to the next request message and does not
                                    // call DoTrans again for the same request.
                                    continue;
                                }
                            }
                        }

                        // Every non-status reply is kept, including one whose code below stops the
                        // loop.
                        responseMessage.Add(recv);
                        if (recv.Length >= 18)
                        {
                            // Characters 12 to 17 hold a six-character code. Anything other than
                            // "000000" ends the loop, so later requests are not sent, yet the call
                            // still returns Ok. A reply shorter than 18 bytes skips this test and
                            // the loop goes on.
                            if (System.Text.Encoding.GetEncoding("iso-8859-1").GetString(recv).Substring(12, 6) != "000000")
                            {
                                break;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // Any exception in the AIDL exchange, from the transport or from parsing,
                        // is reported as UnknownError, and the exception message is logged.
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Unknown Error: " + e.Message);
                        _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                        _executionResult.SetErrorCode(ExecutionResult.Code.UnknownError);
                        return _executionResult;
                    }
#endregion
                }
                else
                {
                    // The PL branch opens a new connection for every request message and closes it
                    // after that message's reply.
                    if (ConnectErrorCode.Ok != _plCommunication.Connect())
                    {
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                        _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                        _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                        return _executionResult;
                    }
                    SendErrorCode sendResult = _plCommunication.Send(requestMessage[i]);
                    // Translates transport send codes into result codes and logs them; the check
                    // below decides whether to stop.
                    switch (sendResult)
                    {
                        case SendErrorCode.ConnectError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                            break;
                        case SendErrorCode.SendDataError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Send Data Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.SendDataError);
                            break;
                        case SendErrorCode.ReceiveAckTimeout:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Ack Timeout");
                            _executionResult.SetErrorCode(ExecutionResult.Code.RecvAckTimeout);
                            break;
                        case SendErrorCode.ReceiveAckError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Ack Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.RecvAckError);
                            break;
                    }
                    // Any send code other than Ok closes the connection and returns the error just
                    // set.
                    if (SendErrorCode.Ok != sendResult)
                    {
                        _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                        _plCommunication.Close();
                        return _executionResult;
                    }

                    // Reads until a message that is not a status report arrives. Status reports
                    // update _reportStatus and the loop reads again with the same timeout. A
                    // message of 8 bytes or fewer, one with five or fewer fields, or one whose
                    // second field is not A35 ends the loop and becomes this request's reply.
                    while (true)
                    {
                        ReceiveErrorCode recvResult = _plCommunication.Receive(out recv, timeout);

                        switch (recvResult)
                        {
                            case ReceiveErrorCode.ConnectError:
                                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                                _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                                break;
                            case ReceiveErrorCode.SendAckError:
                                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Send Data Error");
                                _executionResult.SetErrorCode(ExecutionResult.Code.SendDataError);
                                break;
                            case ReceiveErrorCode.ReceiveDataTimeout:
                                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Timeout");
                                _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataTimeout);
                                break;
                            case ReceiveErrorCode.ReceiveDataError:
                                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Error");
                                _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataError);
                                break;
                            case ReceiveErrorCode.LrcError:
                                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Lrc Error");
                                _executionResult.SetErrorCode(ExecutionResult.Code.LrcError);
                                break;
                            case ReceiveErrorCode.ExceptionalHttpStatusCode:
                                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Exceptional Http Status Code");
                                _executionResult.SetErrorCode(ExecutionResult.Code.ExceptionalHttpStatusCode);
                                break;
                        }
                        if (ReceiveErrorCode.Ok != recvResult)
                        {
                            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                            _plCommunication.Close();
                            return _executionResult;
                        }

                        // A null buffer is treated as a receive error even when the transport
                        // returned Ok.
                        if (null == recv)
                        {
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataError);
                            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                            _plCommunication.Close();
                            return _executionResult;
                        }

                        if (null != recv && recv.Length > 8)
                        {
                            string strRecv = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(recv);
                            string[] terminal_s = strRecv.Split('\u001C');
                            if (terminal_s.Length > 5)
                            {
                                if (terminal_s[1] == "A35")
                                {
                                    // Same trimming and validation as the AIDL branch, but here a
                                    // status report never leaves the loop. The next Receive call
                                    // waits for the real reply to the same request.
                                    terminal_s[5] = terminal_s[5].Substring(0, terminal_s[5].Length - 2);
                                    if (String.IsNullOrEmpty(terminal_s[5]))
                                    {
                                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Report Status is invalid.");
                                    }
                                    else if (terminal_s[5].Length > 9)
                                    {
                                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Report Status is invalid.");
                                    }
                                    else if (isStringCanChangeToInt(terminal_s[5]))
                                    {
                                        _reportStatus = Int32.Parse(terminal_s[5]);
                                        _isReportStatusReturn = true;
                                    }
                                    else
                                    {
                                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Report Status is invalid.");
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Called once per request, after the final reply is read and before the code
                    // check and Close.
                    _plCommunication.ReceiveEot();

                    responseMessage.Add(recv);
                    // Same stop rule as the AIDL branch. A code other than "000000" at characters
                    // 12 to 17 closes the connection and leaves the loop, skipping the remaining
                    // requests, and the result is still Ok.
                    if (recv.Length >= 18)
                    {
                        if (System.Text.Encoding.GetEncoding("iso-8859-1").GetString(recv).Substring(12, 6) != "000000")
                        {
                            _plCommunication.Close();
                            break;
                        }
                    }
                    // Normal close for this request; the next iteration connects again.
                    _plCommunication.Close();
                }
            }

            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "Process Success");
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
            // Ok is set only here. This point is reached after all requests ran or after a reply
            // stopped the loop early.
            _executionResult.SetErrorCode(ExecutionResult.Code.Ok);
            return _executionResult;
        }
#endregion

#region DoJsonProcess
        // For json data do an entire communication; json data is not easy to separate an entire json data from recv buffer.
        internal ExecutionResult DoJsonProcess(object[] requestObject, out System.Collections.Generic.List<Response> responseObject)
        {
            // Unlike DoProcess, one JSON connection serves the whole batch. ConnectJson runs once,
            // SendJson and ReceiveJson run per request object, and a single ReceiveJsonEot and
            // Close run at the end.
            _terminal.Log.RemoveLogAsDays();
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------Start---------------------------");
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "POSLink dll version: V1.06.00");
            responseObject = new System.Collections.Generic.List<Response>();

            int timeout = Int32.MaxValue;
            if (_commSetting._timeout > 0)
            {
                timeout = _commSetting._timeout;
            }

            // Both null and an empty array are rejected here, unlike DoProcess, which accepts an
            // empty list.
            if (null == requestObject || 0 == requestObject.Length)
            {
                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Pack Request Error");
                _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                _executionResult.SetErrorCode(ExecutionResult.Code.PackRequestError);
                return _executionResult;
            }
            if (ConnectErrorCode.Ok != _plCommunication.ConnectJson())
            {
                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                return _executionResult;
            }
            for (int i = 0; i < requestObject.Length; i++)
            {
                // A null element ends the batch. The objects before it are processed and the call
                // still returns Ok.
                if (null == requestObject[i])
                {
                    break;
                }
                // Each object is wrapped in the versioned JSON envelope built by PackJsonPackage
                // before sending.
                byte[] sendMsg = PackJsonPackage(requestObject[i]);

                // The request's position in the batch is passed to the transport along with the
                // bytes.
                SendErrorCode sendResult = _plCommunication.SendJson(sendMsg, i);
                switch (sendResult)
                {
                    case SendErrorCode.ConnectError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                        break;
                    case SendErrorCode.SendDataError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Send Data Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.SendDataError);
                        break;
                    case SendErrorCode.ReceiveAckTimeout:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Ack Timeout");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvAckTimeout);
                        break;
                    case SendErrorCode.ReceiveAckError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Ack Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvAckError);
                        break;
                }
                if (SendErrorCode.Ok != sendResult)
                {
                    _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                    _plCommunication.Close();
                    return _executionResult;
                }

                byte[] recv;
                // The response object's type comes from CreateResponse applied to the first
                // request object. A new response object is made for each request.
                Response res = CreateResponse(requestObject[0]);
                do
                {
                    // Status reports read here are only skipped. Unlike DoProcess, they do not
                    // update _reportStatus.
                    ReceiveErrorCode recvResult = _plCommunication.ReceiveJson(out recv, timeout);

                    switch (recvResult)
                    {
                        case ReceiveErrorCode.ConnectError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                            break;
                        case ReceiveErrorCode.SendAckError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Send Data Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.SendDataError);
                            break;
                        case ReceiveErrorCode.ReceiveDataTimeout:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Timeout");
                            _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataTimeout);
                            break;
                        case ReceiveErrorCode.ReceiveDataError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataError);
                            break;
                        case ReceiveErrorCode.LrcError:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Lrc Error");
                            _executionResult.SetErrorCode(ExecutionResult.Code.LrcError);
                            break;
                        case ReceiveErrorCode.ExceptionalHttpStatusCode:
                            _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Exceptional Http Status Code");
                            _executionResult.SetErrorCode(ExecutionResult.Code.ExceptionalHttpStatusCode);
                            break;
                    }

                    if (ReceiveErrorCode.Ok != recvResult)
                    {
                        _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                        _plCommunication.Close();
                        return _executionResult;
                    }

                    if (null == recv)
                    {
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataError);
                        _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                        _plCommunication.Close();
                        return _executionResult;
                    }
                    // If the received object is ReportStatus, read again.
                } while (JsonModule.GetCommandName(System.Text.Encoding.GetEncoding("iso-8859-1").GetString(recv)) == "ReportStatus");

                // The final buffer is unpacked into the response object, and its ResponseCode
                // decides whether the batch continues.
                res.UnPackJson(recv);
                responseObject.Add(res);
                // A code other than "000000" stops the batch after keeping that response. The
                // remaining objects are not sent and the result is still Ok.
                if (responseObject[i].ResponseCode != "000000")
                {
                    break;
                }
            }
            // send a eot when recv the ack of the last send;
            _plCommunication.ReceiveJsonEot();
            // Runs after the EOT step, both at normal end and after an early stop.
            _plCommunication.Close();

            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "Process Success");
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");

            _executionResult.SetErrorCode(ExecutionResult.Code.Ok);
            return _executionResult;
        }
#endregion

#region DoMultiCmdProcess
        // This function is only used for CloudCmp command for producing an end signal(eot);
        internal ExecutionResult DoMultiCmdProcess(System.Collections.Generic.List<byte[]> requestMessage, out System.Collections.Generic.List<byte[]> responseMessage)
        {
            // All requests are sent first, each after its own Connect call, and only then are the
            // replies read, one Receive per request in the same order. ReceiveEot and Close run
            // once at the end. There is no status-report filtering and no early stop on a response
            // code, so on success the reply list has as many entries as the request list.
            _terminal.Log.RemoveLogAsDays();
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------Start---------------------------");
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "POSLink dll version: V1.06.00");
            responseMessage = new System.Collections.Generic.List<byte[]>(0);

            int timeout = Int32.MaxValue;
            if (_commSetting._timeout > 0)
            {
                timeout = _commSetting._timeout;
            }

            if (null == requestMessage)
            {
                _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Pack Request Error");
                _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                _executionResult.SetErrorCode(ExecutionResult.Code.PackRequestError);
                return _executionResult;
            }
            for (int i = 0; i < requestMessage.Count; i++)
            {
                // Connect is called again for every message, with no Close between sends.
                if (ConnectErrorCode.Ok != _plCommunication.Connect())
                {
                    _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                    _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                    _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                    return _executionResult;
                }
                SendErrorCode sendResult = _plCommunication.Send(requestMessage[i]);
                switch (sendResult)
                {
                    case SendErrorCode.ConnectError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                        break;
                    case SendErrorCode.SendDataError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Send Data Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.SendDataError);
                        break;
                    case SendErrorCode.ReceiveAckTimeout:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Ack Timeout");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvAckTimeout);
                        break;
                    case SendErrorCode.ReceiveAckError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Ack Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvAckError);
                        break;
                }
                if (SendErrorCode.Ok != sendResult)
                {
                    _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                    _plCommunication.Close();
                    return _executionResult;
                }
            }
            // Second phase: one reply is read per request, in order. Any non-Ok code closes the
            // connection and returns, leaving the replies read so far in responseMessage.
            for (int i = 0; i < requestMessage.Count; i++)
            {
                byte[] recv;
                ReceiveErrorCode recvResult = _plCommunication.Receive(out recv, timeout);

                switch (recvResult)
                {
                    case ReceiveErrorCode.ConnectError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Connect Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.ConnectError);
                        break;
                    case ReceiveErrorCode.SendAckError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Send Data Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.SendDataError);
                        break;
                    case ReceiveErrorCode.ReceiveDataTimeout:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Timeout");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataTimeout);
                        break;
                    case ReceiveErrorCode.ReceiveDataError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Recv Data Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.RecvDataError);
                        break;
                    case ReceiveErrorCode.LrcError:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Lrc Error");
                        _executionResult.SetErrorCode(ExecutionResult.Code.LrcError);
                        break;
                    case ReceiveErrorCode.ExceptionalHttpStatusCode:
                        _terminal.Log.WriteLog(Common.LogTypeEnum.ERROR, "Exceptional Http Status Code");
                        _executionResult.SetErrorCode(ExecutionResult.Code.ExceptionalHttpStatusCode);
                        break;
                }
                if (ReceiveErrorCode.Ok != recvResult)
                {
                    _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
                    _plCommunication.Close();
                    return _executionResult;
                }
                // Added as received, with no null or code check.
                responseMessage.Add(recv);
            }
            _plCommunication.ReceiveEot();

            _plCommunication.Close();

            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "Process Success");
            _terminal.Log.WriteLog(Common.LogTypeEnum.DEBUG, "----------------------------End---------------------------");
            _executionResult.SetErrorCode(ExecutionResult.Code.Ok);
            return _executionResult;
        }
#endregion


#region private function
        /// <summary>
        /// True only for a non-empty string made solely of ASCII digits 0 to 9. For example, "0042"
        /// passes, while "-5", " 7" and "" fail. Because signs and spaces are rejected, Int32.Parse
        /// is only given plain digit strings.
        /// </summary>
        private bool isStringCanChangeToInt(System.String str)
        {
            Boolean b_int = true;
            if (str.Length <= 0)
            {
                return false;
            }
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] < '0' || str[i] > '9')
                {
                    b_int = false;
                    break;
                }
            }
            return b_int;
        }
       
        /// <summary>
        /// Checks STX/ETX framing: at least 5 bytes, STX first, and ETX in the byte before the
        /// last. If more than one STX appears outside the last byte, the ref parameter is replaced
        /// by the tail starting at the last STX, found scanning back from the second-to-last byte.
        /// For example, [STX a STX b ETX x] has two STX bytes, so it becomes [STX b ETX x].
        /// </summary>
        private bool IsResponseFormatRight(ref byte[] response)
        {
            if (null == response || response.Length < 5)
            {
                return false;
            }
            if (Common.Constants.ACharacterConst.CONST_STX != response[0])
            {
                return false;
            }
            if (Common.Constants.ACharacterConst.CONST_ETX != response[response.Length - 2])
            {
                return false;
            }
            int sNum = 0;
            // The last byte is left out of the STX count.
            for (int i = 0; i < response.Length - 1; i++)
            {
                if (Common.Constants.ACharacterConst.CONST_STX == response[i])
                {
                    sNum += 1;
                }
            }
            if (sNum > 1)
            {
                for (int i = response.Length - 2; i >= 0; i--)
                {
                    if (Common.Constants.ACharacterConst.CONST_STX == response[i])
                    {
                        // A new array is built and assigned to the ref parameter, so the caller's
                        // variable ends up pointing at the trimmed copy.
                        byte[] tmpResponse = new byte[response.Length - i];
                        Array.Copy(response, i, tmpResponse, 0, response.Length - i);
                        response = new byte[tmpResponse.Length];
                        tmpResponse.CopyTo(response, 0);
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps one request object in an envelope holding a version and a request list with a
        /// single entry of command name plus properties. The envelope is then serialised with
        /// DataContractJsonSerializer into UTF-8 bytes.
        /// </summary>
        private byte[] PackJsonPackage(object data)
        {
            JsonModule jm = new JsonModule();
            jm.command = FindCommandName(data);
            jm.properties = data;

            JsonRequestMainModule jrmm = new JsonRequestMainModule();
            jrmm.version = "1.62";
            jrmm.request = new System.Collections.Generic.List<object>();
            jrmm.request.Add(jm);

            System.Type mtype = jrmm.GetType();
            System.Runtime.Serialization.Json.DataContractJsonSerializerSettings setting =
                new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings();
            // Stops the serializer from adding __type hints for the object-typed properties and
            // list items.
            setting.EmitTypeInformation = System.Runtime.Serialization.EmitTypeInformation.Never;
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(mtype, setting);

            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            serializer.WriteObject(stream1, jrmm);
            byte[] dataBytes = new byte[stream1.Length];
            // WriteObject leaves the stream at its end, so the position is reset before the bytes
            // are read back.
            stream1.Position = 0;
            stream1.Read(dataBytes, 0, (int)stream1.Length);
            string result = System.Text.Encoding.UTF8.GetString(dataBytes);
            // The serializer escapes each forward slash as a backslash followed by a slash. This
            // replace undoes that across the whole text, so "a\/b" becomes "a/b".
            result = result.Replace("\\/", "/");
            dataBytes = System.Text.Encoding.UTF8.GetBytes(result);

            return dataBytes;
        }

        /// <summary>
        /// Maps the request's exact runtime type to a command name. Only ResourceFileData is known
        /// and gives "UpdateResourceFile"; any other type, including a subclass, gives an empty
        /// string. A throwaway ResourceFileData is built only to obtain its Type.
        /// </summary>
        private string FindCommandName(object data)
        {
            string commandName = "";
            if(data.GetType() == new global::POSLink2.Manage.ResourceFileData().GetType())
            {
                commandName = "UpdateResourceFile";
            }
            return commandName;
        }

        /// <summary>
        /// Pairs with FindCommandName: a ResourceFileData request gets an UpdateResourceFileRsp to
        /// unpack into, and any other type gets null.
        /// </summary>
        private Response CreateResponse(object request)
        {
            if (request.GetType() == new global::POSLink2.Manage.ResourceFileData().GetType())
            {
                return new UpdateResourceFileRsp();
            }
            return null;
        }
#endregion
    }
}

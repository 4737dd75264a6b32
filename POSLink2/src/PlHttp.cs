/*
 * Talks to a terminal over TCP in two ways. On the legacy path, a TcpClient writes each message as
 * the text of a URL whose query is the Base64 form of the message bytes. The reply stream is then
 * parsed by hand for an HTTP 200 status line and a 0x02 to 0x03 frame with an LRC byte. On the
 * JSON path, HttpClient posts the body and the response body is read back. SendJson only starts
 * the POST and keeps the pending task in a field that ReceiveJson waits on, so those two calls
 * must come in that order.
 */
using System;
using System.Runtime.CompilerServices;
using POSLink2.CommSetting;
using System.Net.Sockets;
using System.Net;

namespace POSLink2
{
    class PlHttp : PlCommunication
    {
        /// <summary>
        /// Created by Connect; Send and Receive require it to be connected.
        /// </summary>
        private TcpClient _tcpClient;
        /// <summary>
        /// Taken from the client by Send, or by Receive if Send has not set it, and reused by both.
        /// </summary>
        private NetworkStream _streamToServer;
        private CommSetting.CommSetting _commSetting;
        private Log _log;

        private System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// The pending POST started by SendJson; ReceiveJson waits on it and CloseJson clears it.
        /// </summary>
        private System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> _httpResponseMessage;

        /// <summary>
        /// Set by Cancel; Receive checks and clears it, then writes one cancel frame.
        /// </summary>
        private bool isCanceled;
        public PlHttp(Terminal terminal)
        {
            _commSetting = terminal.CommSetting;
            _log = terminal.Log;
        }

        /// <summary>
        /// The address must parse as a literal IP, and no host name lookup is done. A malformed
        /// address and a failed connection are both logged and reported as Error.
        /// </summary>
        public override ConnectErrorCode Connect()
        {
            _tcpClient = new TcpClient();
            IPAddress ipAddress;
            try
            {
                ipAddress = System.Net.IPAddress.Parse(_commSetting._ip);
            }
            catch(System.FormatException e2)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e2.Message);
                return ConnectErrorCode.Error;
            }
            try
            {
                _tcpClient.Connect(ipAddress, _commSetting._port);
            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ConnectErrorCode.Error;
            }
            return ConnectErrorCode.Ok;
        }

        /// <summary>
        /// Nothing to open here: the HttpClient is created on the first SendJson.
        /// </summary>
        public override ConnectErrorCode ConnectJson()
        {
            return ConnectErrorCode.Ok;
        }

        public override SendErrorCode Send(byte[] msg)
        {
            if (_tcpClient == null || (_tcpClient.Connected == false))
            {
                return SendErrorCode.ConnectError;
            }
            // The stream is stored so that Receive reads from the same connection.
            _streamToServer = _tcpClient.GetStream();
            try
            {
                _log.ConvertMessage(msg, Log.ConvertMessageTypeEnum.Send);
                string postData = "http://" + _commSetting._ip + ":" + _commSetting._port.ToString() + "?" + System.Convert.ToBase64String(msg);
                byte[] byteData = System.Text.Encoding.UTF8.GetBytes(postData);
                _streamToServer.Write(byteData, 0, byteData.Length);
            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return SendErrorCode.SendDataError;
            }
            
            return SendErrorCode.Ok;
        }

        /// <summary>
        /// Starts the POST to /POSLinkJSON on the configured ip and port with an application/json
        /// body, and returns Ok without waiting. Failures of the request itself show up later, in
        /// ReceiveJson.
        /// </summary>
        public override SendErrorCode SendJson(byte[] msg, int index)
        {
            try
            {
                _log.ConvertMessageJson(msg, Log.ConvertMessageTypeEnum.Send);

                var byteContent = new System.Net.Http.ByteArrayContent(msg);
                byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                if (_httpClient == null)
                {
                    // One HttpClient is reused across calls until CloseJson disposes it.
                    _httpClient = new System.Net.Http.HttpClient();
                }
                _httpResponseMessage = _httpClient.PostAsync("http://" + _commSetting._ip + ":" + _commSetting._port.ToString() + "/POSLinkJSON", byteContent);

            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return SendErrorCode.SendDataError;
            }

            return SendErrorCode.Ok;
        }

        /// <summary>
        /// Reads up to 1000 bytes at a time until it has seen, in order: an HTTP status with 200
        /// right after the space, a 0x02 byte, a 0x03 byte, and one more byte taken as the LRC. The
        /// collected frame from 0x02 onward is returned after the LRC check.
        /// </summary>
        public override ReceiveErrorCode Receive(out byte[] buffer, int timeout)
        {
            buffer = null;
            if (_tcpClient == null || (_tcpClient.Connected == false))
            {
                return ReceiveErrorCode.ConnectError;
            }
            if (_streamToServer == null)
            {
                _streamToServer = _tcpClient.GetStream();
            }

            int bufferLength = 1000;
            byte[] recvBuffer = new byte[bufferLength];
            byte[] recvAllBuffer = null;
            bool isServerReturnPacketStart = false;
            bool isPacketStart = false;
            bool isPacketData = false;
            bool isLrc = false;
            DateTime start = DateTime.Now;
            // Caps each Read at 1000 ms; the loop as a whole is bounded by the timeout argument.
            _streamToServer.ReadTimeout = 1000;
            while (true)
            {
                // A fresh, zeroed buffer on each pass lets the zero-byte scan below find where the
                // received bytes end.
                recvBuffer = new byte[bufferLength];
                TimeSpan span = DateTime.Now - start;
                if (span.TotalMilliseconds > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
                if (isCanceled)
                {
                    isCanceled = false;
                    byte[] cancelMessage = packCancel();
                    _log.ConvertMessage(cancelMessage, Log.ConvertMessageTypeEnum.Send);
                    try
                    {
                        string postData = "http://" + _commSetting._ip + ":" + _commSetting._port.ToString() + "?" + System.Convert.ToBase64String(cancelMessage);
                        byte[] byteData = System.Text.Encoding.UTF8.GetBytes(postData);
                        _streamToServer.Write(byteData, 0, byteData.Length);
                    }
                    catch (Exception e)
                    {
                        _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    }
                }
                int length = -1;

                try
                {
                    // A socket that is readable but has nothing to peek means the peer has closed
                    // the connection. This is reported as ReceiveDataError rather than waiting for
                    // the timeout.
                    if (_tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] check = new byte[1];
                        if (_tcpClient.Client.Receive(check, SocketFlags.Peek) == 0)
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, "Disconnected");
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                    }
                    // When no data is available, the pass counts as empty and the loop polls again
                    // without sleeping.
                    if (_streamToServer.DataAvailable)
                    {
                        length = _streamToServer.Read(recvBuffer, 0, bufferLength);
                    }
                    else
                    {
                        length = 0;
                    }
                }
                catch (Exception e)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    return ReceiveErrorCode.ReceiveDataError;
                }

                if (length < 0) // abnormal          
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }
                else if (length == 0) // no response                       
                {
                    continue;
                }
                else
                {
                    if (!isServerReturnPacketStart) // check response first
                    {
                        byte[] spaceCharArray = new byte[] { 0x20 };
                        byte[] rescCode = new byte[] { 0x32, 0x30, 0x30 };
                        // Example: a chunk starting with HTTP/1.1 200 OK has its space at 8 and
                        // 200 at 9, so the difference is 1 and the status is accepted.
                        int spaceCharIndex = Common.ByteIndexOf(recvBuffer, spaceCharArray); // response first space char
                        int rescCodeIndex = Common.ByteIndexOf(recvBuffer, rescCode); // response 200
                        if (spaceCharIndex == -1 || rescCodeIndex == -1) // some return data exception
                        {
                            int returnZeroDataLength = 0;
                            // Unless the data itself contains a zero, the first zero marks the end
                            // of the received bytes. A chunk shorter than 10 bytes is dropped and
                            // reading goes on, while a longer one is an error. A chunk that fills
                            // all 1000 bytes has no zero, leaves the count at 0 and is also
                            // dropped.
                            for (int i = 0; i < recvBuffer.Length; i++)
                            {
                                if (recvBuffer[i] == 0)
                                {
                                    returnZeroDataLength = i;
                                    break;
                                }
                            }
                            if (returnZeroDataLength < 10) // sometime return many data 0x00
                            {
                                continue;
                            }
                            else
                            {
                                return ReceiveErrorCode.ReceiveDataError;
                            }
                        }
                        else
                        {
                            if (rescCodeIndex - spaceCharIndex != 1) // return data exception
                            {
                                return ReceiveErrorCode.ExceptionalHttpStatusCode;
                            }
                            else
                            {
                                isServerReturnPacketStart = true;
                            }
                        }
                    }
                    if (isServerReturnPacketStart && (!isPacketStart)) // received '['
                    {
                        // Everything before the first 0x02, including the HTTP headers, is cut off
                        // and length is reduced to match. A 0x02 in the last slot of the buffer is
                        // not taken as a start.
                        for (int i = 0; i < recvBuffer.Length; i++)
                        {
                            if (recvBuffer[i] == 2 && i != recvBuffer.Length - 1)
                            {
                                byte[] recvBufferResize = new byte[length - i];
                                Array.Copy(recvBuffer, i, recvBufferResize, 0, length - i);
                                recvBuffer = new byte[recvBufferResize.Length];
                                Array.Copy(recvBufferResize, 0, recvBuffer, 0, recvBufferResize.Length);
                                length -= i;
                                isPacketStart = true;
                                break;
                            }
                        }
                    }
                    if (isServerReturnPacketStart && isPacketStart && (!isPacketData)) // received ']'
                    {
                        // If 0x03 is not the last received byte, the LRC is taken to be in the
                        // same chunk. If it is the last byte, the next read is limited to one
                        // byte, which the else branch takes as the LRC.
                        for (int i = 0; i < length; i++)
                        {
                            if (recvBuffer[i] == 3)
                            {
                                isPacketData = true;
                                if (i != length - 1)
                                {
                                    isLrc = true;
                                }
                                else
                                {
                                    bufferLength = 1;
                                }
                            }
                        }
                    }
                    else if ((isServerReturnPacketStart && isPacketStart && isPacketData) && (!isLrc))
                    {
                        isLrc = true;
                    }

                    // Chunks read before a 0x02 is found are not stored.
                    if (!isPacketStart)
                    {
                        continue;
                    }
                    byte[] recvAppendBuffer = new byte[length];
                    Array.Copy(recvBuffer, 0, recvAppendBuffer, 0, length);
                    recvAllBuffer = Common.ConcatArray(recvAllBuffer, recvAppendBuffer);

                    // receive [SET][I2TO][CRLF][]././^
                    if (isServerReturnPacketStart & isPacketStart & isPacketData & isLrc)
                    {
                        break;
                    }
                }
            }
            // The LRC is checked over all bytes between the first and the last stored byte, so the
            // last stored byte is taken as the LRC.
            _log.ConvertMessage(recvAllBuffer, Log.ConvertMessageTypeEnum.Receive);

            byte[] content = new byte[recvAllBuffer.Length - 2];
            Array.Copy(recvAllBuffer, 1, content, 0, recvAllBuffer.Length - 2);
            byte lrc = recvAllBuffer[recvAllBuffer.Length - 1];
            if (Common.CreateLrc(content) != lrc)
            {
                return ReceiveErrorCode.LrcError;
            }
            // The returned buffer is the whole frame, including the 0x02, the 0x03 and the LRC
            // byte.
            buffer = new byte[recvAllBuffer.Length];
            Array.Copy(recvAllBuffer, 0, buffer, 0, recvAllBuffer.Length);

            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Busy-waits, without sleeping, on the task from SendJson until it completes or timeout
        /// milliseconds pass. It returns ReceiveDataError when no POST is pending.
        /// </summary>
        public override ReceiveErrorCode ReceiveJson(out byte[] buffer, int timeout)
        {
            buffer = null;

            if (_httpResponseMessage == null)
            {
                return ReceiveErrorCode.ReceiveDataError;
            }

            DateTime start = DateTime.Now;
            while (true)
            {
                TimeSpan span = DateTime.Now - start;
                if (span.TotalMilliseconds > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
                if (_httpResponseMessage.IsCompleted)
                {
                    break;
                }
            }

            if (_httpResponseMessage.IsFaulted || _httpResponseMessage.IsCanceled)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, _httpResponseMessage.Exception != null ? _httpResponseMessage.Exception.Message : "Request canceled");
                return ReceiveErrorCode.ReceiveDataError;
            }

            // Only a reason phrase of exactly OK is accepted, so the check depends on the phrase
            // text rather than the numeric status code.
            if (_httpResponseMessage.Result.ReasonPhrase != "OK")
            {
                return ReceiveErrorCode.ReceiveDataError;
            }

            // Blocks until the whole response body is read; the body is returned as it is, with no
            // frame or LRC around it.
            buffer = _httpResponseMessage.Result.Content.ReadAsByteArrayAsync().Result;

            _log.ConvertMessageJson(buffer, Log.ConvertMessageTypeEnum.Send);
            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// There is nothing to consume over this transport, so both EOT waits are empty.
        /// </summary>
        public override void ReceiveEot()
        {
        }

        public override void ReceiveJsonEot()
        {
        }

        /// <summary>
        /// The stream is set to null so the next Receive gets a new one, while _tcpClient stays
        /// assigned until Connect replaces it with a new client.
        /// </summary>
        public override void Close()
        {
            if (_streamToServer != null)
            {
                _streamToServer.Close();
                _streamToServer.Dispose();
                _streamToServer = null;
            }
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient.Dispose();
            }
        }

        /// <summary>
        /// A Task can be disposed only after it has completed, so a POST that is still running is
        /// just dropped from the field.
        /// </summary>
        public override void CloseJson()
        {
            if (_httpResponseMessage != null)
            {
                if (_httpResponseMessage.IsCompleted)
                {
                    _httpResponseMessage.Dispose();
                }
                _httpResponseMessage = null;
            }
            if (_httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
        }

        /// <summary>
        /// Only Receive reacts to the flag; ReceiveJson does not check it.
        /// </summary>
        public override void Cancel()
        {
            isCanceled = true;
        }

        /// <summary>
        /// Builds the same 11-byte cancel frame as the serial class: 0x02, nine fixed ASCII
        /// characters ending in 0x03, and an LRC over those nine characters.
        /// </summary>
        private byte[] packCancel()
        {
            byte[] cancelMsg = new byte[11];
            string overallString = "A14\u001C1.62\u0003";
            byte crcByte = Common.CreateLrc(System.Text.Encoding.ASCII.GetBytes(overallString));
            overallString = "\u0002" + overallString;
            System.Text.Encoding.ASCII.GetBytes(overallString).CopyTo(cancelMsg, 0);
            cancelMsg[10] = crcByte;

            return cancelMsg;
        }

    }
}

/*
 * Carries terminal messages over TLS in two ways: framed STX/ETX/LRC messages over an SslStream on
 * a TcpClient, and JSON messages as an HttpClient POST. The framed path needs Connect before Send
 * and Receive. Send writes the payload as base64 text behind an https-style prefix, and Receive
 * polls an asynchronous read until it has an HTTP 200 status line, an STX-to-ETX frame and the LRC
 * byte after it. SendJson starts a POST and keeps the pending task, which ReceiveJson polls;
 * CloseJson drops the client so the next SendJson builds a new one. Cancel only sets a flag that a
 * running Receive turns into a cancel frame.
 */
using POSLink2;
using POSLink2.CommSetting;
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace POSLink2
{
    internal class PlHttps : PlCommunication
    {
        private TcpClient _tcpClient;
        private CommSetting.CommSetting _commSetting;
        private Log _log;

        //ssl connect
        private SslStream _sslStream;

        //https connect
        private HttpClient _httpClient;
        /// <summary>
        /// Holds the POST still in flight from SendJson, not a finished response; ReceiveJson waits
        /// on it and CloseJson disposes it.
        /// </summary>
        private System.Threading.Tasks.Task<HttpResponseMessage> _httpResponseMessage;

        /// <summary>
        /// Set by Cancel and cleared by the Receive loop when it sends the cancel frame, so each
        /// Cancel call sends at most one cancel frame.
        /// </summary>
        private bool isCanceled;

        /// <summary>
        /// PL
        /// </summary>
        /// <param name="terminal"></param>
        public PlHttps(Terminal terminal)
        {
            _commSetting = terminal.CommSetting;
            _log = terminal.Log;
        }

        /// <summary>
        /// Shared by the SslStream in Connect and the HttpClientHandler in SendJson. It rejects the
        /// connection only when the server presents no certificate; any other policy error, such as
        /// a name mismatch or an untrusted chain, still returns true.
        /// </summary>
        internal bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                return false; // Not trusted
            }

            // Trust Self-Signed Server Certificate.
            // Using `true` by pass certificate issues.
            return true;
        }


        public override ConnectErrorCode Connect()
        {
            // Ssl connection
            try
            {
                _tcpClient = new TcpClient(_commSetting._ip, _commSetting._port);
                // Passing false closes the network stream together with the SslStream, so Close
                // closing both is harmless.
                _sslStream = new SslStream(_tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                string host = _commSetting._ip;
                // The configured IP is used as the target host name, only TLS 1.2 is offered, and
                // revocation is not checked. A handshake failure throws and is handled by the
                // catch below.
                _sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
            }
            catch (Exception ex)
            {
                // Closes whatever part of the connection was built before the failure, so a later
                // Send or Receive finds the TcpClient not connected and returns ConnectError.
                if (_sslStream != null)
                {
                    _sslStream.Close();
                }
                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                }
                _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                return ConnectErrorCode.Error;
            }

            return ConnectErrorCode.Ok;
        }

        /// <summary>
        /// The JSON path opens its connection inside SendJson, so there is nothing to do here.
        /// </summary>
        public override ConnectErrorCode ConnectJson()
        {
            // Https connection
            return ConnectErrorCode.Ok;
        }

        public override SendErrorCode Send(byte[] msg)
        {
            // check tcp connection
            if ((_tcpClient == null) || !_tcpClient.Connected)
            {
                return SendErrorCode.ConnectError;
            }
            _log.ConvertMessage(msg, Log.ConvertMessageTypeEnum.Send);
            try
            {
                // add "https://" before msg
                string returnStr =
                            "https://" +
                             _commSetting._ip +
                            ":" +
                            _commSetting._port.ToString() +
                            "?" +
                            Convert.ToBase64String(msg);
                byte[] returnByte;
                returnByte = Encoding.UTF8.GetBytes(returnStr);

                _sslStream.Write(returnByte);
            }
            catch (Exception ex)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                return SendErrorCode.SendDataError;
            }

            return SendErrorCode.Ok;
        }

        /// <summary>
        /// The index argument is not used. The POST is started but not awaited, so an error from
        /// the server shows up later in ReceiveJson, not here.
        /// </summary>
        public override SendErrorCode SendJson(byte[] msg, int index)
        {
            try
            {
                _log.ConvertMessageJson(msg, Log.ConvertMessageTypeEnum.Send);
                // Add request content: HttpContent content by HttpRequestMessage
                HttpContent CONTENT = new ByteArrayContent(msg);

                // Add request header: Content-Type
                CONTENT.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                if (_httpClient == null)
                {
                    // This is a process-wide setting, so it also affects other
                    // ServicePointManager-based connections in the same application.
                    ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    HttpClientHandler HttpClientHandler = new HttpClientHandler();
                    HttpClientHandler.ServerCertificateCustomValidationCallback = ValidateServerCertificate;
                    _httpClient = new HttpClient(HttpClientHandler);
                }
                // Posts to the fixed path /POSLinkJSON on the configured IP and port; the returned
                // task is polled by ReceiveJson.
                _httpResponseMessage = _httpClient.PostAsync("https://" + _commSetting._ip + ":" + _commSetting._port.ToString() + "/POSLinkJSON", CONTENT);

            }
            catch (Exception ex)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                return SendErrorCode.SendDataError;
            }

            return SendErrorCode.Ok;
        }

        /// <summary>
        /// On success, buffer holds the whole frame: STX, body, ETX and the LRC byte, with any HTTP
        /// header text before STX stripped off.
        /// </summary>
        public override ReceiveErrorCode Receive(out byte[] buffer, int timeout)
        {
            buffer = null;
            // check port
            if ((_tcpClient == null) || !_tcpClient.Connected)
            {
                return ReceiveErrorCode.ConnectError;
            }
            // Also the byte count for each new BeginRead; it drops to 1 once ETX is the last byte
            // received, so the next read fetches only the LRC.
            int maxBufferSize = 1000;
            byte[] recData = new byte[maxBufferSize];
            byte[] tmp = null;

            //Is the start?
            bool isStarted = false;
            //Is the end?
            bool isEnded = false;
            // isFirst means the status line has been checked, isStarted means STX has been found,
            // isEnded means ETX has been found, and isFinished means the LRC byte is also in hand.
            bool isFinished = false;

            bool isFirst = false;

            //set ReadTimeout 1s
            _sslStream.ReadTimeout = 1000;

            //Is a asynchronous reading request
            bool hasAsyncRequest = false;
            IAsyncResult AsyncResult = null;

            //Is receive time out?
            DateTime startReceive = DateTime.Now;
            // Busy-polls with no sleep; the only exits are timeout, an error return, or a complete
            // frame.
            do
            {
                double msSend = (DateTime.Now - startReceive).TotalMilliseconds;
                if (msSend > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }

                // A Cancel from elsewhere is honoured here by writing a cancel frame in the same
                // form as Send. The loop then keeps waiting for the terminal's reply. A failed
                // write is only logged.
                if (isCanceled)
                {
                    isCanceled = false;
                    byte[] cancelBuf = packCancel();
                    _log.ConvertMessage(cancelBuf, Log.ConvertMessageTypeEnum.Send);
                    try
                    {
                        // add "https://" before msg
                        string returnStr =
                                    "https://" +
                                     _commSetting._ip +
                                    ":" +
                                    _commSetting._port.ToString() +
                                    "?" +
                                    Convert.ToBase64String(cancelBuf);
                        byte[] returnByte;
                        returnByte = Encoding.UTF8.GetBytes(returnStr);

                        _sslStream.Write(returnByte);
                    }
                    catch (Exception ex)
                    {
                        _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                    }
                }

                int recLen = -1;
                try
                {
                    if (!hasAsyncRequest)
                    {
                        // At most one read is outstanding. A new one is issued only after the
                        // previous one has been ended, and it reuses recData.
                        AsyncResult = _sslStream.BeginRead(recData, 0, maxBufferSize, null, recData);
                        hasAsyncRequest = true;
                    }
                    // A read that has not completed counts as zero bytes, so the loop comes back
                    // and checks the timeout and the cancel flag again.
                    if ((AsyncResult != null) && AsyncResult.IsCompleted)
                    {
                        hasAsyncRequest = false;
                        recLen = _sslStream.EndRead(AsyncResult);
                    }
                    else
                    {
                        recLen = 0;
                    }
                }
                catch (Exception ex)
                {
                    // An exception carrying error code 10060 is treated like an empty read; any
                    // other exception ends the receive.
                    if (!Common.ExceptionContainsErrorCode(ex, 10060))
                    {
                        _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                        return ReceiveErrorCode.ReceiveDataError;
                    }
                    recLen = 0;
                }

                if (recLen < 0)
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }

                // An empty read never ends the loop by itself; it goes around again.
                if (recLen == 0)
                {
                    if (!isFirst)
                        continue;
                    if (!isStarted)
                        continue;
                    if (!isEnded)
                        continue;
                    if (!isFinished)
                        continue;
                }
                if (recLen > 0)
                {
                    // Only the first chunk with data is checked for the status line. The first
                    // space must be followed immediately by "200". With "HTTP/1.1 200 OK" the
                    // space is at 8 and "200" at 9, a difference of 1. A reply with no "200"
                    // anywhere gives ReceiveDataError; a "200" found elsewhere gives
                    // ExceptionalHttpStatusCode.
                    if (!isFirst)
                    {
                        //"HTTP/1.1 200 OK", "HTTP/1.1 417 Exceptional Http Status Code"
                        //0x20=32,0x32=50, 0x30=48
                        byte[] ArrayA = { 0x20 };
                        byte[] Array200 = { 0x32, 0x30, 0x30 };
                        // Both searches cover the whole 1000-byte buffer, not just the recLen
                        // bytes just read.
                        int start = Common.ByteIndexOf(recData, ArrayA);
                        int statusCode = Common.ByteIndexOf(recData, Array200);

                        if ((start == -1) || (statusCode == -1))
                        {
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        else
                        {
                            if ((statusCode - start) != 1)
                            {
                                return ReceiveErrorCode.ExceptionalHttpStatusCode;
                            }
                            else
                            {
                                isFirst = true;
                            }
                        }
                    }
                    // 判斷封包開頭位置
                    if (isFirst && !isStarted)
                    {

                        // Moves the frame so STX sits at index 0 and drops the header bytes before
                        // it. If STX is at 50 in a 120-byte read, 70 bytes remain.
                        for (int i = 0; i < recData.Length; i++)
                        {
                            if ((recData[i] == 0x02) && (i != recData.Length - 1))
                            {
                                Array.Copy(recData, i, recData, 0, (recLen - i));
                                recLen = recLen - i;
                                isStarted = true;
                                break;
                            }
                        }

                    }

                    // 判斷封包結束位置
                    if ((isFirst) && (isStarted) && (!isEnded))
                    {

                        // If ETX is not the last byte, the LRC byte came in the same read and the
                        // frame is complete. If ETX is the last byte, one more read for the LRC is
                        // needed.
                        for (int i = 0; i < recLen; i++)
                        {
                            if (recData[i] == 0x03)
                            {
                                isEnded = true;
                                if (i != recLen - 1)
                                {
                                    isFinished = true;
                                }
                                else
                                {
                                    maxBufferSize = 1;
                                }
                            }
                        }
                    }
                    else if ((isFirst) && (isStarted) && (isEnded) && (!isFinished))
                    {
                        // The first read after ETX supplies the LRC byte.
                        isFinished = true;
                    }

                    // Data before STX is thrown away and the loop reads again.
                    if (!isStarted)
                    {
                        continue;
                    }
                    byte[] newArray2 = new byte[recLen];
                    Array.Copy(recData, 0, newArray2, 0, recLen);
                    // 若有資料收到，則加到後面位置
                    tmp = Common.ConcatArray(tmp, newArray2);
                    // Each chunk from STX onward is appended to tmp, and the loop stops once the
                    // frame and the LRC are both held.
                    if ((isFirst) && (isStarted) && (isEnded) && (isFinished))
                    {
                        break;
                    }

                }
            } while (true);

            _log.ConvertMessage(tmp, Log.ConvertMessageTypeEnum.Receive);

            // The LRC covers everything after STX up to and including ETX. That is the frame minus
            // its first byte (STX) and last byte (the received LRC), the same span packCancel
            // uses.
            byte[] temp = new byte[tmp.Length - 2];
            Array.Copy(tmp, 1, temp, 0, tmp.Length - 2);
            byte recLrc = tmp[tmp.Length - 1];
            if (Common.CreateLrc(temp) != recLrc)
            {
                return ReceiveErrorCode.LrcError;
            }

            buffer = new byte[tmp.Length];
            Array.Copy(tmp, 0, buffer, 0, tmp.Length);

            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Works without Connect. It needs a prior SendJson; otherwise there is no pending task and
        /// the call fails at once.
        /// </summary>
        public override ReceiveErrorCode ReceiveJson(out byte[] buffer, int timeout)
        {
            buffer = null;

            if (_httpResponseMessage == null)
            {
                return ReceiveErrorCode.ReceiveDataError;
            }

            // Is receive time out? 
            DateTime startReceive = DateTime.Now;
            // Spins until the POST task completes. The timeout counts from this call, not from
            // SendJson.
            do
            {
                double msSend = (DateTime.Now - startReceive).TotalMilliseconds;
                if (msSend > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
            } while (!_httpResponseMessage.IsCompleted);

            if (_httpResponseMessage.IsFaulted || _httpResponseMessage.IsCanceled)
            {
                return ReceiveErrorCode.ReceiveDataError;
            }

            // Checks the reason phrase text, not the numeric status code, so only an exact "OK" is
            // accepted.
            if (_httpResponseMessage.Result.ReasonPhrase != "OK")
            {
                return ReceiveErrorCode.ReceiveDataError;
            }

            // Check response message: _httpResponseMessage.Result
            buffer = _httpResponseMessage.Result.Content.ReadAsByteArrayAsync().Result;

            // Receive response content: HttpContent content by HttpResponseMessage
            _log.ConvertMessageJson(buffer, Log.ConvertMessageTypeEnum.Receive);

            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Both EOT hooks do nothing for this transport.
        /// </summary>
        public override void ReceiveEot()
        {
        }

        public override void ReceiveJsonEot()
        {
        }

        /// <summary>
        /// PL
        /// </summary>
        public override void Close()
        {
            if (_sslStream != null)
            {
                _sslStream.Close();
            }
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
        }

        public override void CloseJson()
        {
            // Dispose all HttpClient by http request
            if (_httpResponseMessage != null && _httpResponseMessage.IsCompleted)
            {
                _httpResponseMessage.Dispose();
            }
            _httpResponseMessage = null;

            if (_httpClient != null)
            {
                _httpClient.Dispose();
            }
            // Clearing the client makes the next SendJson build a fresh handler and client.
            _httpClient = null;
        }

        /// <summary>
        /// Has no effect unless Receive is looping and reaches its next iteration.
        /// </summary>
        public override void Cancel()
        {
            isCanceled = true;
        }

        /// <summary>
        /// Builds an 11-byte frame: STX, the 9 ASCII characters of the cancel command ending in
        /// ETX, then the LRC at index 10. The LRC is computed before STX is added, matching the
        /// span checked in Receive.
        /// </summary>
        private byte[] packCancel()
        {
            byte[] cancelArray = new byte[11];
            //STX FS field_delimiter
            string cancelStr = "A14\u001C1.62\x03";
            byte cancelLrc = Common.CreateLrc(Encoding.ASCII.GetBytes(cancelStr));
            
            //real ASX
            cancelStr = "\x02" + cancelStr;
            Encoding.ASCII.GetBytes(cancelStr).CopyTo(cancelArray, 0);
            cancelArray[10] = cancelLrc;

            return cancelArray;
        }
    }
}

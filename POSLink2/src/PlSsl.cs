/*
 * Carries terminal messages over one TLS socket in two framings. The first uses STX/ETX/LRC frames
 * with single-byte acknowledgements; the second uses JSON bodies behind a 15-byte text header,
 * acknowledged with 16-byte header-style replies. Connect or ConnectJson opens the TcpClient and
 * SslStream that every other method uses, and Close or CloseJson shuts them. Send and SendJson
 * write a message and wait for its acknowledgement, making up to three attempts. Receive and
 * ReceiveJson poll for a reply and then write an acknowledgement back, which Receive skips for one
 * reply type. ReceiveEot and ReceiveJsonEot read and log what the terminal sends afterwards.
 */
using POSLink2;
using POSLink2.CommSetting;
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace POSLink2
{
    internal class PlSsl : PlCommunication
    {
        private TcpClient _tcpClient;
        private CommSetting.CommSetting _commSetting;
        private Log _log;

        /// <summary>
        /// Created by Connect or ConnectJson and shared by every read and write here; Close and
        /// CloseJson close it.
        /// </summary>
        private SslStream _sslStream;

        /// <summary>
        /// Set by Cancel and consumed only by Receive, which clears it before writing the cancel
        /// frame.
        /// </summary>
        private bool isCanceled;

        /// <summary>
        /// PL
        /// </summary>
        /// <param name="terminal"></param>
        public PlSsl(Terminal terminal)
        {
            _commSetting = terminal.CommSetting;
            _log = terminal.Log;
        }

        /// <summary>
        /// Applied to the TLS session opened by Connect and ConnectJson. It returns false only when
        /// the policy flags equal exactly RemoteCertificateNotAvailable, and true for every other
        /// value.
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
                // The TcpClient constructor connects synchronously. The IP string is the target
                // host name for the handshake, which is limited to TLS 1.2 with no client
                // certificates and no revocation check.
                _tcpClient = new TcpClient(_commSetting._ip, _commSetting._port);
                _sslStream = new SslStream(_tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                string host = _commSetting._ip;
                _sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
            }
            catch (Exception ex)
            {
                // Either object may already exist when a later step throws, so each one is closed
                // only if non-null before the error is logged.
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
        /// Repeats Connect step for step. Both framings share the same socket setup and differ only
        /// in how the send and receive methods frame bytes.
        /// </summary>
        public override ConnectErrorCode ConnectJson()
        {
            // Ssl connection
            try
            {
                _tcpClient = new TcpClient(_commSetting._ip, _commSetting._port);
                _sslStream = new SslStream(_tcpClient.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                string host = _commSetting._ip;
                _sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
            }
            catch (Exception ex)
            {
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
        /// Makes up to three attempts. Each writes the frame, then polls a one-byte read for up to
        /// 9 seconds. 0x06 returns Ok. 0x00 or 0x15 starts another attempt. Any other byte is
        /// ReceiveAckError. A silent third attempt returns ReceiveAckTimeout, and three NUL or NAK
        /// replies fall through to ReceiveAckError.
        /// </summary>
        public override SendErrorCode Send(byte[] msg)
        {
            for (int i = 0; i < 3; i++)
            {
                // check tcp connection
                if ((_tcpClient == null) || !_tcpClient.Connected)
                {
                    return SendErrorCode.ConnectError;
                }
                _log.ConvertMessage(msg, Log.ConvertMessageTypeEnum.Send);
                try
                {
                    _sslStream.Write(msg);
                }
                catch (Exception ex)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                    return SendErrorCode.SendDataError;
                }
                byte[] buf = { 0 };
                //Is a asynchronous read request
                bool hasAsyncRequest = false;
                IAsyncResult AsyncResult = null;
                //Length of receiving data
                int recLen = -1;

                //Is start send message?
                DateTime startSend = DateTime.Now;
                // The loop runs while the poll sees no data, so the 9-second check only ever meets
                // a recLen of 0. On the first two attempts a timeout sets buf to null, so the
                // reply check below is skipped and the frame is sent again.
                do
                {
                    double msSend = (DateTime.Now - startSend).TotalMilliseconds;
                    if (msSend > 9000) // Receive first response time: 9s
                    {
                        if (i == 2)
                        {
                            return SendErrorCode.ReceiveAckTimeout;
                        }
                        else if (recLen == 0)
                        {
                            buf = null;
                            break;
                        }
                        break;
                    }
                    recLen = -1;
                    try
                    {
                        if (!hasAsyncRequest)
                        {
                            // One one-byte read is issued per attempt and checked on each pass.
                            // EndRead runs only after IsCompleted is true, so a pass never blocks.
                            AsyncResult = _sslStream.BeginRead(buf, 0, 1, null, null);
                            hasAsyncRequest = true;
                        }
                        if ((AsyncResult != null) && AsyncResult.IsCompleted)
                        {
                            recLen = _sslStream.EndRead(AsyncResult);
                        }
                        else
                        {
                            recLen = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception carrying error code 10060 is treated as no data yet. Any
                        // other exception returns ReceiveAckError without further attempts.
                        if (!Common.ExceptionContainsErrorCode(ex, 10060))
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                            return SendErrorCode.ReceiveAckError;
                        }
                        else
                        {
                            recLen = 0;
                        }
                    }

                    if (recLen < 0)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                }
                while (recLen == 0) ;
                // 以手動將程式碼寫成記錄檔
                _log.ConvertMessage(buf, Log.ConvertMessageTypeEnum.Receive);


                // buf is null only after an attempt timed out, so that case moves straight to the
                // next attempt.
                if (buf != null)
                {
                    if (buf[0] == 0x06) //ack
                    {
                        return SendErrorCode.Ok;
                    }
                    else if ((buf[0] != 0x00) && (buf[0] != 0x15)) //NUL , NAK
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                }
            }

            return SendErrorCode.ReceiveAckError;
        }

        /// <summary>
        /// Puts the 15-byte header from packHead, with sequence number index and the final-packet
        /// flag, in front of the body. Then it makes up to three attempts, each waiting up to 9
        /// seconds for 16 reply bytes. A last byte of 0x06 with a matching header is Ok, and 0x06
        /// with any difference is ReceiveAckError. 0x00 or 0x15 retries, and anything else fails.
        /// </summary>
        public override SendErrorCode SendJson(byte[] msg, int index)
        {
            msg = packHead(msg, index, false);
            for (int i = 0; i < 3; i++)
            {
                // check tcp connection
                if ((_tcpClient == null) || !_tcpClient.Connected)
                {
                    return SendErrorCode.ConnectError;
                }
                _log.ConvertMessageJson(msg, Log.ConvertMessageTypeEnum.Send);
                try
                {
                    _sslStream.Write(msg);
                }
                catch (Exception ex)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                    return SendErrorCode.SendDataError;
                }
                // 讀取東西出來
                int readLength = 16;
                byte[] recData = new byte[readLength];
                // 表示還沒開始讀
                bool hasAsyncRequest = false;
                IAsyncResult AsyncResult = null;

                // startIndex counts the reply bytes received so far and is where the next read
                // places data. The loop ends once it reaches 16.
                int startIndex = 0;
                //Is start send message?
                DateTime startSend = DateTime.Now;
                do
                {
                    double msSend = (DateTime.Now - startSend).TotalMilliseconds;
                    if (msSend > 9000) // Receive first response time: 9s
                    {
                        if (i == 2)
                        {
                            return SendErrorCode.ReceiveAckTimeout;
                        }
                        else
                        {
                            // On the first two attempts a timeout logs whatever partial reply was
                            // read and then resends the message.
                            _log.ConvertMessage(recData, Log.ConvertMessageTypeEnum.Receive);
                            break;
                        }
                    }

                    int recLen = -1;
                    try
                    {
                        if (!hasAsyncRequest)
                        {
                            AsyncResult = _sslStream.BeginRead(recData, startIndex, readLength - startIndex, null, recData);
                            hasAsyncRequest = true;
                        }
                        if ((AsyncResult != null) && AsyncResult.IsCompleted)
                        {
                            recLen = _sslStream.EndRead(AsyncResult);
                        }
                        else
                        {
                            recLen = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                        return SendErrorCode.ReceiveAckError;
                    }

                    if (recLen < 0)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }

                    if (recLen != 0)
                    {
                        
                        startIndex += recLen;

                        if (readLength == startIndex)
                        {
                            break;
                        }
                    }
                }
                while (true) ;
                // log
                _log.ConvertMessage(recData, Log.ConvertMessageTypeEnum.Receive);

                // 檢查頭時，需要將初須回傳的 Note 拿掉
                byte[] checkByte = new byte[16];
                // The expected reply is the sent header's first 15 bytes with the length field
                // (bytes 5 to 10) set to "000001", byte 14 set to '0', and 0x06 last. For example,
                // a 42-byte body with index 1 has the header "PJ015000042001" plus "0", which maps
                // to "PJ015000001001" plus "0", then 0x06.
                Array.Copy(msg, 0, checkByte, 0, 15);
                Array.Copy(new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x31 }, 0, checkByte, 5, 6);
                checkByte[checkByte.Length - 2] = 0x30;
                checkByte[checkByte.Length - 1] = 0x06;

                if (recData[recData.Length - 1] == 0x06) //ack
                {
                    // Compared as UTF-8 strings, so every one of the 16 bytes must match.
                    if (Encoding.UTF8.GetString(recData) != Encoding.UTF8.GetString(checkByte))
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                    else
                    {
                        return SendErrorCode.Ok;
                    }
                }
                else if ((recData[recData.Length - 1] != 0x00) && (recData[recData.Length - 1] != 0x15)) //NUL , NAK
                {
                    return SendErrorCode.ReceiveAckError;
                }
            }

            return SendErrorCode.ReceiveAckError;
        }

        /// <summary>
        /// Waits up to timeout milliseconds for one STX, body, ETX, LRC frame. The first chunk must
        /// start with STX, and chunks are appended until ETX and the byte after it are in. The LRC
        /// is then checked, and a single ACK byte is written back.
        /// </summary>
        public override ReceiveErrorCode Receive(out byte[] buffer, int timeout)
        {
            buffer = null;
            // check port
            if ((_tcpClient == null) || !_tcpClient.Connected)
            {
                return ReceiveErrorCode.ConnectError;
            }
            int maxBufferSize = 1000;
            byte[] recData = new byte[maxBufferSize];
            byte[] tmp = null;

            //Is the start?
            bool isStarted = false;
            //Is the end?
            bool isEnded = false;
            bool isFinished = false;

            //Is a asynchronous reading request
            bool hasAsyncRequest = false;
            IAsyncResult AsyncResult = null;

            //Is receive time out?
            DateTime startReceive = DateTime.Now;
            do
            {
                double msSend = (DateTime.Now - startReceive).TotalMilliseconds;
                if (msSend > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
                // The cancel frame is written while the reply read stays pending. A failed write
                // is only logged, and the wait continues.
                if (isCanceled)
                {
                    isCanceled = false;
                    byte[] cancelBuf = packCancel();
                    _log.ConvertMessage(cancelBuf, Log.ConvertMessageTypeEnum.Send);
                    try
                    {
                        _sslStream.Write(cancelBuf);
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
                        AsyncResult = _sslStream.BeginRead(recData, 0, maxBufferSize, null, recData);
                        hasAsyncRequest = true;
                    }
                    if ((AsyncResult != null) && AsyncResult.IsCompleted)
                    {
                        recLen = _sslStream.EndRead(AsyncResult);
                        // Cleared after EndRead so that the next pass issues a fresh read, sized
                        // by the current maxBufferSize.
                        hasAsyncRequest = false;
                    }
                    else
                    {
                        recLen = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Error code 10060 counts as an empty read. Any other exception ends the
                    // receive with ReceiveDataError.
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

                // The loop breaks as soon as all three flags are set, so an empty pass always
                // reaches continue.
                if (recLen == 0)
                {
                    if (!isStarted)
                        continue;
                    if (!isEnded)
                        continue;
                    if (!isFinished)
                        continue;
                }
                if (recLen > 0)
                {
                    // 判斷封包開頭位置
                    if (!isStarted)
                    {
                        // The frame must begin at the very first byte of the first chunk. Any
                        // other leading data is logged and ends the receive with ReceiveDataError.
                        if (recData[0] != 0x02)
                        {
                            // 收到非 finish 也非 STX 的東西，表示有問題
                            byte[] PreInfo = new byte[recLen];
                            Array.Copy(recData, 0, PreInfo, 0, recLen);
                            _log.ConvertMessage(PreInfo, Log.ConvertMessageTypeEnum.Receive);
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        else
                        {
                            isStarted = true;
                        }
                    }

                    // 判斷封包結束位置
                    if (!isEnded)
                    {
                        // Scans for 0x03 (ETX). If ETX is not the chunk's last byte, the LRC came
                        // with it and the frame is complete. If it is, maxBufferSize becomes 1, so
                        // the next read asks for only one byte, the LRC.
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
                    else
                    {
                        // ETX ended an earlier chunk, so this chunk is taken as the LRC, which
                        // completes the frame.
                        isFinished = true;
                    }

                    byte[] tmp2 = new byte[recLen];
                    Array.Copy(recData, 0, tmp2, 0, recLen);
                    // 若有資料收到，則加到後面位置
                    tmp = Common.ConcatArray(tmp, tmp2);
                    if ((isStarted) && (isEnded) && (isFinished))
                    {
                        break;
                    }

                }
            } while (true);

            _log.ConvertMessage(tmp, Log.ConvertMessageTypeEnum.Receive);

            // The LRC covers bytes 1 through length-2, that is, everything after STX up to and
            // including ETX, and must equal the last byte. For example, a 12-byte frame checks
            // indexes 1 to 10 against index 11.
            byte[] temp = new byte[tmp.Length - 2];
            Array.Copy(tmp, 1, temp, 0, tmp.Length - 2);
            byte recLrc = tmp[tmp.Length - 1];
            if (Common.CreateLrc(temp) != recLrc)
            {
                return ReceiveErrorCode.LrcError;
            }
            buffer = new byte[tmp.Length];
            Array.Copy(tmp, 0, buffer, 0, tmp.Length);

            // Latin-1 maps each byte to one char, so Substring(3,3) reads bytes 3 to 5 of the
            // frame. When they read "A35", the method returns Ok without writing an ACK.
            if (Encoding.GetEncoding("iso-8859-1").GetString(tmp).Substring(3,3) == "A35")
            {
                return ReceiveErrorCode.Ok;
            }
            // For every other frame a single 0x06 is written. If that write fails, the result is
            // SendAckError even though buffer already holds the checked frame.
            byte[] ret = { 0x06 };
            _log.ConvertMessage(ret, Log.ConvertMessageTypeEnum.Send);
            try
            {
                _sslStream.Write(ret);
            }
            catch (Exception ex)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                return ReceiveErrorCode.SendAckError;
            }

            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Reads one header-framed JSON message within timeout milliseconds. The first chunk's
        /// header gives the body length, and chunks are appended until the header and body bytes
        /// are all in. The body is returned without the header, and a 16-byte acknowledgement is
        /// written back.
        /// </summary>
        public override ReceiveErrorCode ReceiveJson(out byte[] buffer, int timeout)
        {
            buffer = null;
            // check port
            if ((_tcpClient == null) || !_tcpClient.Connected)
            {
                return ReceiveErrorCode.ConnectError;
            }

            int maxBufferSize = 1000;

            // 存取中 
            byte[] recData = new byte[maxBufferSize];
            byte[] tmp = null;

            // 專指用有效資料，因此要先得的前排的總資料的長度
            int headLength = 15;
            int legalDataLength = 0;

            //Is the start?
            bool isStarted = false;

            //Is the end?
            bool isEnded = false;

            //Is a asynchronous reading request
            bool hasAsyncRequest = false;
            IAsyncResult AsyncResult = null;

            //Is receive time out?
            DateTime startReceive = DateTime.Now;
            do
            {
                double msSend = (DateTime.Now - startReceive).TotalMilliseconds;
                if (msSend > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }

                int recLen = -1;

                try
                {
                    if (!hasAsyncRequest)
                    {
                        AsyncResult = _sslStream.BeginRead(recData, 0,  maxBufferSize, null, recData);
                        hasAsyncRequest = true;
                    }
                    if ((AsyncResult != null) && AsyncResult.IsCompleted)
                    {
                        recLen = _sslStream.EndRead(AsyncResult);
                        hasAsyncRequest = false;
                    }
                    else
                    {
                        recLen = 0;
                    }
                }
                catch (Exception ex)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                    return ReceiveErrorCode.ReceiveDataError;
                }

                if (recLen < 0)
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }

                if (recLen == 0)
                {
                    if (!isStarted)
                        continue;
                    if (!isEnded)
                        continue;
                }
                if (recLen > 0)
                {
                    if (!isStarted)
                    {
                        if (recData.Length >= headLength)
                        {
                            // 拿到資料長度
                            byte[] moidida = new byte[6];
                            // Bytes 5 to 10 of the first chunk hold the body length as six ASCII
                            // digits, the field packHead writes. For example, "000042" gives 42 +
                            // 15 = 57 total bytes to read.
                            Array.Copy(recData, 5, moidida, 0, 6);
                            string test = Encoding.GetEncoding("iso-8859-1").GetString(moidida);

                            try
                            {
                                // A length field that Int32.Parse rejects is logged and ends the
                                // receive with ReceiveDataError.
                                legalDataLength = Int32.Parse(test) + headLength;
                            }
                            catch (Exception ex)
                            {
                                _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                                return ReceiveErrorCode.ReceiveDataError;
                            }
                            isStarted = true;
                        }
                        else
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, Encoding.UTF8.GetString(recData));
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                    }

                    // 判斷封包結束位置
                    if (isStarted && !isEnded)
                    {
                        // Each chunk's length, the first included, is subtracted from the
                        // remaining count. With 57 expected, chunks of 40 and 17 leave 17 and then
                        // 0, which ends the read. Chunks of 40 and then 20 drive the count
                        // negative and return ReceiveDataError.
                        legalDataLength -= recLen;

                        if (legalDataLength < 0)
                        {
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        else if (legalDataLength == 0)
                        {
                            isEnded = true;
                        }
                    }

                    byte[] tmp2 = new byte[recLen];
                    Array.Copy(recData, 0, tmp2, 0, recLen);
                    // 若有資料收到，則加到後面位置
                    tmp = Common.ConcatArray(tmp, tmp2);
                    if (isStarted && isEnded)
                    {
                        break;
                    }

                }
            } while (true);

            _log.ConvertMessageJson(tmp, Log.ConvertMessageTypeEnum.Receive);

            // 因為要將這次讀的東西存在指定的位置
            buffer = new byte[tmp.Length - headLength];
            // buffer holds only the body: 57 collected bytes yield a 42-byte buffer copied from
            // index 15 onward.
            Array.Copy(tmp, headLength, buffer, 0, buffer.Length);

            // The acknowledgement mirrors the received header the same way SendJson builds its
            // expected reply: length field "000001", byte 14 set to '0', then 0x06.
            byte[] ret = new byte[16];
            Array.Copy(tmp, 0, ret, 0, 15);
            Array.Copy(new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x31 }, 0, ret, 5, 6);
            ret[ret.Length - 2] = 0x30;
            ret[ret.Length - 1] = 0x06;

            _log.ConvertMessage(ret, Log.ConvertMessageTypeEnum.Send);
            try
            {
                _sslStream.Write(ret);
            }
            catch (Exception ex)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, ex.Message);
                return ReceiveErrorCode.SendAckError;
            }

            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Waits up to 9 seconds for one byte and only logs it. Nothing is returned, so the caller
        /// cannot tell a timeout from any byte value. Exceptions from BeginRead or EndRead are not
        /// caught here and reach the caller.
        /// </summary>
        public override void ReceiveEot()
        {
            byte[] buf = { 0 };
            //Is a asynchronous read request
            bool hasAsyncRequest = false;
            IAsyncResult AsyncResult = null;

            //Is receive time out?
            DateTime startReceive = DateTime.Now;
            do
            {
                double msSend = (DateTime.Now - startReceive).TotalMilliseconds;
                if (msSend > 9000)
                {
                    break;
                }

                if (!hasAsyncRequest)
                {
                    AsyncResult = _sslStream.BeginRead(buf, 0, 1, null, buf);
                    hasAsyncRequest = true;
                }

                int recLen;
                if ((AsyncResult != null) && AsyncResult.IsCompleted)
                {
                    recLen = _sslStream.EndRead(AsyncResult);
                }
                else
                {
                    recLen = 0;
                }

                if (recLen < 0)
                {
                    break;
                }

                if (recLen == 0)
                {
                    continue;
                }

                _log.ConvertMessage(buf, Log.ConvertMessageTypeEnum.Receive);
                break;
            }
            while (true);
        }

        /// <summary>
        /// Waits up to 9 seconds for 16 bytes, placing each read at startIndex. The buffer is
        /// logged whatever was read, and slots never filled stay zero.
        /// </summary>
        public override void ReceiveJsonEot()
        {   
            // Need to read full 16 Bytes

            int readLength = 16;
            // 讀取東西出來
            byte[] recData = new byte[readLength];

            // 表示還沒開始讀
            bool hasAsyncRequest = false;
            IAsyncResult AsyncResult = null;

            int startIndex = 0;
            //Is start send message?
            DateTime startSend = DateTime.Now;
            do
            {
                double msSend = (DateTime.Now - startSend).TotalMilliseconds;
                if (msSend > 9000) // Receive first response time: 9s
                {
                    break;
                }

                int recLen = -1;
                // 沒開始讀東西的話，要開始讀
                if (!hasAsyncRequest)
                {
                    AsyncResult = _sslStream.BeginRead(recData, startIndex, readLength - startIndex, null, recData);
                    hasAsyncRequest = true;
                }
                // 開始讀完時，要計數
                if ((AsyncResult != null) && AsyncResult.IsCompleted)
                {
                    recLen = _sslStream.EndRead(AsyncResult);
                    hasAsyncRequest = false;

                }
                else // 讀還沒止無，計數為 0，跑到下一次迴圈
                {
                    recLen = 0;
                }

                // 讀出問題，就直接不讀了
                if (recLen < 0)
                {
                    break;
                }

                // 有讀東西出來的話，把目前讀到的筆數加到筆數上
                if (recLen != 0)
                {
                    startIndex += recLen;

                    // 讀取長度滿時，就跳出
                    if (readLength == startIndex)
                    {
                        break;
                    }
                }
            }
            while (true) ;
            // log
            _log.ConvertMessage(recData, Log.ConvertMessageTypeEnum.Receive);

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

        /// <summary>
        /// Same steps as Close, since both framings share the one socket and stream.
        /// </summary>
        public override void CloseJson()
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

        /// <summary>
        /// Only Receive acts on this flag; ReceiveJson and the send methods never read it.
        /// </summary>
        public override void Cancel()
        {
            isCanceled = true;
        }

        /// <summary>
        /// Returns 11 bytes: STX, the 9 characters of cancelStr, then an LRC over those 9
        /// characters. That is the same range Receive checks, from after STX through ETX.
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

        /// <summary>
        /// Builds a 15-character ASCII header in front of the body: "PJ", "015", the body length in
        /// six digits, the index in three digits, and one flag character. For example, a 42-byte
        /// body with index 1 and no next packet gets "PJ015000042001" plus "0", a 57-byte packet in
        /// all. An index above 999 or a body over 999999 bytes widens its field and makes the
        /// header longer than 15 bytes.
        /// </summary>
        internal byte[] packHead(byte[] package, int index, bool hasPackageNext)
        {
            // A null package yields null rather than a packet that holds only a header.
            if (package == null)
            {
                return null;
            }

            string headStr;
            headStr = "";

            headStr += "PJ"; // command-class 2 char
            headStr += "015";  // VERSION
            headStr += package.Length.ToString("D6");
            headStr += index.ToString("D3"); // HEADSEQNO
            if (hasPackageNext)
            {
                headStr += "1"; // message 1 char: 0x31 = 1 NEXT 0x30 = 0 FINAL
            }
            else
            {
                headStr += "0"; // message 1 char
            }

            byte[] tmpHeadByte = Encoding.UTF8.GetBytes(headStr);
            byte[] tmpPacket = new byte[package.Length + tmpHeadByte.Length];

            Array.Copy(tmpHeadByte, 0, tmpPacket, 0, tmpHeadByte.Length);
            Array.Copy(package, 0, tmpPacket, tmpHeadByte.Length, package.Length);

            return tmpPacket;
        }

    }
}

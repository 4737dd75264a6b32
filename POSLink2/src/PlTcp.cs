/*
 * Carries terminal messages over a TCP socket in two framings. One uses STX/ETX frames checked by
 * an LRC and answered with a single ACK or NAK byte (Send, Receive, ReceiveEot). The other uses
 * JSON payloads behind a 15-character ASCII header, answered with a 16-byte header-plus-ACK echo
 * (SendJson, ReceiveJson, ReceiveJsonEot). Connect or ConnectJson must run first to create the
 * TcpClient that the other methods use, and the network stream taken from it is kept in a shared
 * field. Each wait is a busy poll against a wall-clock deadline that checks for a peer close
 * before reading, and Cancel only sets a flag that Receive acts on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Net.Sockets;

namespace POSLink2
{
    internal class PlTcp : PlCommunication
    {
        /// <summary>
        /// Created anew by each Connect or ConnectJson call; the send and receive methods check it
        /// before touching the socket.
        /// </summary>
        private TcpClient _tcpClient = null;
        /// <summary>
        /// Re-fetched from the client before each write; the receive methods fetch it only while it
        /// is still null, and Close resets it to null.
        /// </summary>
        private NetworkStream _streamToServer = null;
        private CommSetting.CommSetting _commSetting = null;
        private Log _log = null;
        /// <summary>
        /// Set by Cancel and read only by Receive's wait loop, which clears it after writing the
        /// cancel frame.
        /// </summary>
        private bool isCanceled = false;

        /// <summary>
        /// Captures the terminal's settings and log; no socket is opened until Connect.
        /// </summary>
        public PlTcp(Terminal terminal)
        {
            this._commSetting = terminal.CommSetting;
            this._log = terminal.Log;
        }

        /// <summary>
        /// Parses the configured address as a literal IP, so host names are not resolved, then
        /// connects synchronously; a bad address or any connect exception is logged and reported as
        /// Error.
        /// </summary>
        public override ConnectErrorCode Connect()
        {
            _tcpClient = new TcpClient();
            IPAddress ip;
            try
            {
                ip = IPAddress.Parse(_commSetting._ip);
            }
            catch (FormatException e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ConnectErrorCode.Error;
            }
            try
            {
                _tcpClient.Connect(ip, _commSetting._port);
            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ConnectErrorCode.Error;
            }
            return ConnectErrorCode.Ok;
        }

        /// <summary>
        /// Performs the same steps as Connect.
        /// </summary>
        public override ConnectErrorCode ConnectJson()
        {
            _tcpClient = new TcpClient();
            IPAddress ip;
            try
            {
                ip = IPAddress.Parse(_commSetting._ip);
            }
            catch (FormatException e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ConnectErrorCode.Error;
            }
            try
            {
                _tcpClient.Connect(ip, _commSetting._port);
            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ConnectErrorCode.Error;
            }
            return ConnectErrorCode.Ok;
        }

        /// <summary>
        /// Up to three attempts, each writing the whole frame and then waiting up to nine seconds
        /// for a one-byte reply. ACK ends with Ok; NAK, a 0x00 byte or silence triggers a resend,
        /// and on the third attempt becomes ReceiveAckError or ReceiveAckTimeout; any other byte, a
        /// read exception or a peer close fails at once.
        /// </summary>
        public override SendErrorCode Send(byte[] msg)
        {
            //最大重送次數3次
            for (int i = 0; i < 3; i++)
            {
                if (_tcpClient == null || !_tcpClient.Connected)
                {
                    return SendErrorCode.ConnectError;
                }
                _log.ConvertMessage(msg, Log.ConvertMessageTypeEnum.Send);
                _streamToServer = _tcpClient.GetStream();
                // Reads below happen only when DataAvailable reports bytes, so the nine-second
                // deadline, not this timeout, bounds the wait.
                _streamToServer.ReadTimeout = 1000;
                try
                {
                    _streamToServer.Write(msg, 0, msg.Length);
                }
                catch (System.Exception e)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    return SendErrorCode.SendDataError;
                }

                // Fresh for each attempt and pre-filled with 0x00.
                byte[] ack = new byte[1] { 0x00 };
                DateTime sendTime = DateTime.Now;
                int reviceLength = -1;
                do
                {   //檢查 Terminal 是否 9 秒內都沒收到 ACK 回應
                    // The deadline is checked before each read; on the first two attempts a silent
                    // terminal sets ack to null so the code after the loop moves straight to the
                    // next attempt.
                    if ((DateTime.Now - sendTime).TotalMilliseconds > 9000)
                    {
                        //若已送到第3次時.傳送回傳ACK逾時ERROR
                        if (i == 2)
                        {
                            return SendErrorCode.ReceiveAckTimeout;
                        }
                        else if (reviceLength == 0)
                        {
                            ack = null;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    reviceLength = -1;
                    try
                    {
                        // Poll with zero wait is true when data is readable or the peer has
                        // closed; a peek returning 0 bytes identifies the close without consuming
                        // any data.
                        if(_tcpClient.Client.Poll(0,SelectMode.SelectRead))
                        {
                            byte[] checkConn = new byte[1];
                            if (_tcpClient.Client.Receive(checkConn, SocketFlags.Peek) == 0)
                            {
                                _log.WriteLog(Common.LogTypeEnum.ERROR, "Disconnected.");
                                return SendErrorCode.ReceiveAckError;
                            }
                        }

                        // Reading only when DataAvailable keeps the call from blocking, so the
                        // loop spins and rechecks the deadline; a zero result means nothing has
                        // arrived yet.
                        if (_streamToServer.DataAvailable)
                        {
                            reviceLength = _streamToServer.Read(ack, 0, 1);
                        }
                        else
                        {
                            reviceLength = 0;
                        }
                    }
                    catch (System.Exception)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }

                    if (reviceLength < 0)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }



                } while (reviceLength == 0);

                _log.ConvertMessage(ack, Log.ConvertMessageTypeEnum.Receive);

                // A null ack means this attempt timed out, so the else branch resends.
                if (ack != null)
                {
                    if (ack[0] == (byte)Const.ASCII.ACK)
                    {
                        break;
                    }
                    else if (ack[0] == 0x00 ||
                        ack[0] == (byte)Const.ASCII.NAK)
                    {
                        if (i == 2)
                        {
                            return SendErrorCode.ReceiveAckError;
                        }
                        continue;
                    }
                    else
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                }
                else
                {
                    continue;
                }
            }

            return SendErrorCode.Ok;
        }

        /// <summary>
        /// Prepends the 15-character header with the next-package flag '0', then over up to three
        /// attempts writes the frame and collects exactly 16 reply bytes within nine seconds each.
        /// </summary>
        public override SendErrorCode SendJson(byte[] msg, int index)
        {
            msg = packHead(msg, index, false);
            //最大重送次數3次
            for (int i = 0; i < 3; i++)
            {
                if (_tcpClient == null || !_tcpClient.Connected)
                {
                    return SendErrorCode.ConnectError;
                }
                _log.ConvertMessageJson(msg, Log.ConvertMessageTypeEnum.Send);
                _streamToServer = _tcpClient.GetStream();
                try
                {
                    _streamToServer.Write(msg, 0, msg.Length);
                }
                catch (Exception e)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    return SendErrorCode.SendDataError;
                }

                // A zeroed buffer for each attempt; reads append at receiveLength until all 16
                // bytes are in, so a reply split across segments is reassembled.
                int ackDataLength = 16;
                byte[] ackData = new byte[ackDataLength];
                int receiveLength = 0;
                bool needBreakWhile = false;
                DateTime sendTime = DateTime.Now;

                while (!needBreakWhile)
                {
                    // On the first two attempts a timeout leaves the loop with whatever was read;
                    // unless the last byte arrived, its zero fill makes the check below retry.
                    if ((DateTime.Now - sendTime).TotalMilliseconds > 9000)
                    {
                        _log.ConvertMessage(ackData, Log.ConvertMessageTypeEnum.Receive);
                        if (i != 2)
                        {
                            break;
                        }
                        else
                        {
                            return SendErrorCode.ReceiveAckTimeout;
                        }
                    }

                    int tempReceiveLength = -1;

                    try
                    {

                        if (_tcpClient.Client.Poll(0, System.Net.Sockets.SelectMode.SelectRead))
                        {
                            byte[] checkConn = new byte[1];
                            if (_tcpClient.Client.Receive(checkConn, System.Net.Sockets.SocketFlags.Peek) == 0)
                            {
                                _log.WriteLog(Common.LogTypeEnum.ERROR, "Disconnected.");
                                return SendErrorCode.ReceiveAckError;
                            }
                        }
                        if (_streamToServer.DataAvailable)
                        {
                            tempReceiveLength = _streamToServer.Read(ackData, receiveLength, ackDataLength - receiveLength);
                        }
                        else
                        {
                            tempReceiveLength = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                        return SendErrorCode.ReceiveAckError;
                    }

                    if (tempReceiveLength < 0)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                    else if (tempReceiveLength == 0)
                    {
                        continue;
                    }
                    else
                    {
                        receiveLength += tempReceiveLength;
                        if (ackDataLength == receiveLength)
                        {
                            needBreakWhile = true;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                _log.ConvertMessage(ackData, Log.ConvertMessageTypeEnum.Receive);

                // The expected reply is built from the sent header: its first 15 bytes with the
                // length field at offsets 5 to 10 replaced by "000001", the next-package flag at
                // offset 14 set to '0', and 0x06 as the one payload byte. Example: header
                // PJ0150001200010 expects PJ0150000010010 followed by 0x06.
                byte[] checkMsg = new byte[16];
                System.Array.Copy(msg, 0, checkMsg, 0, 15);
                System.Array.Copy(new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x31 }, 0, checkMsg, 5, 6);
                checkMsg[checkMsg.Length - 2] = 0x30;
                checkMsg[checkMsg.Length - 1] = 0x06;
                // A reply not ending in ACK is retried only when that byte is 0x00 or NAK and this
                // is not the third attempt; any other byte fails at once.
                if (ackData[ackData.Length - 1] != (byte)Const.ASCII.ACK)
                {
                    _log.WriteLog(Common.LogTypeEnum.DEBUG, "not receive ACK");

                    if (ackData[ackData.Length - 1] != 0x00 &&
                        ackData[ackData.Length - 1] != (byte)Const.ASCII.NAK)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                    if (i == 2)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                }
                else
                {
                    // With ACK present all 16 bytes must equal the expected echo, so a reply whose
                    // header differs in any byte fails rather than retries.
                    string ACKstr = Encoding.UTF8.GetString(ackData);
                    string ACKCheckStr = Encoding.UTF8.GetString(checkMsg);
                    if (ACKstr != ACKCheckStr)
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                    break;
                }
            }

            return SendErrorCode.Ok;
        }

        /// <summary>
        /// Waits up to timeout milliseconds for one STX-to-ETX frame plus its LRC byte, verifies
        /// the LRC, returns the whole frame including STX and LRC, and answers with ACK unless the
        /// reply type is A35.
        /// </summary>
        public override ReceiveErrorCode Receive(out byte[] buffer, int timeout)
        {
            buffer = null;
            if (_tcpClient == null || !_tcpClient.Connected)
            {
                return ReceiveErrorCode.ConnectError;
            }
            if (_streamToServer == null)
            {
                _streamToServer = _tcpClient.GetStream();
            }

            int _receiveDataLength = 1000;
            byte[] readByte = new byte[_receiveDataLength];
            byte[] pkg = null;
            bool stx = false;
            bool etx = false;
            bool lrc = false;
            DateTime sendTime = DateTime.Now;
            while (true)
            {
                if ((DateTime.Now - sendTime).TotalMilliseconds > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
                else
                {
                    // A pending Cancel is handled once here: the flag is cleared, the cancel frame
                    // is written, a write failure is only logged, and the wait goes on for the
                    // terminal's reply.
                    if (isCanceled)
                    {
                        isCanceled = false;
                        byte[] cancelCommand = this.packCancel();
                        _log.ConvertMessage(cancelCommand, Log.ConvertMessageTypeEnum.Send);
                        try
                        {
                            _streamToServer.Write(cancelCommand, 0, cancelCommand.Length);
                        }
                        catch (Exception e)
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                        }
                    }
                }
                int len = -1;   //讀取資料長度
                // A new buffer each pass, sized by _receiveDataLength, which drops to 1 once a
                // chunk has ended exactly on ETX.
                readByte = new byte[_receiveDataLength];
                try
                {
                    if (_tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] checkConn = new byte[1];
                        if (_tcpClient.Client.Receive(checkConn, SocketFlags.Peek) == 0)
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, "Disconnected");
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                    }

                    if (_streamToServer.DataAvailable)
                    {
                        len = _streamToServer.Read(readByte, 0, _receiveDataLength);
                    }
                    else
                    {
                        len = 0;
                    }
                }
                catch (Exception)
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }

                if (len < 0)        //連線有異常
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }
                //沒讀取到資料時繼續讀取
                else if (len == 0)      //沒讀取到資料
                {
                    // Nothing arrived, so polling continues until the deadline.
                    if (stx == false || etx == false || lrc == false)
                    {
                        continue;
                    }
                }

                //開頭不是STX結束程式
                if (len > 0)
                {
                    // Only the first chunk is checked for STX; any other leading byte is logged
                    // and rejected without an ACK.
                    if (stx == false)
                    {
                        if (readByte[0] != (byte)Const.ASCII.STX)
                        {
                            byte[] tempReceiveBytes = new byte[len];
                            Array.Copy(readByte, 0, tempReceiveBytes, 0, len);
                            _log.ConvertMessage(tempReceiveBytes, Log.ConvertMessageTypeEnum.Receive);
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        stx = true;
                    }
                    // 在讀取讀取到ETX之前繼續讀取
                    if (stx == true && etx == false)
                    {
                        // Where ETX falls decides the next step: ETX before the end of the chunk
                        // means the LRC byte follows it in the same chunk, so the frame is
                        // complete; ETX as the last byte means one more byte is needed, and the
                        // read size is cut to 1 so only the LRC is taken.
                        for (int i = 0; i < len; i++)
                        {
                            if (readByte[i] == (byte)Const.ASCII.ETX)
                            {
                                etx = true;
                                if (i != len - 1)
                                {
                                    lrc = true;
                                }
                                else
                                {
                                    _receiveDataLength = 1;
                                }
                            }
                        }
                    }
                    else if (stx == true && etx == true && lrc == false)
                    {
                        // This chunk is the single LRC byte requested after a chunk that ended on
                        // ETX.
                        lrc = true;
                    }


                    byte[] dataBytes = new byte[len];
                    Array.Copy(readByte, 0, dataBytes, 0, len);
                    // Chunks are appended in arrival order; pkg starts null and is built up by
                    // ConcatArray.
                    pkg = Common.ConcatArray(pkg, dataBytes);
                    if (stx == true && etx == true && lrc == true)
                    {
                        break;
                    }
                }
            }

            _log.ConvertMessage(pkg, Log.ConvertMessageTypeEnum.Receive);

            // The LRC covers everything between STX and the LRC byte, ETX included. Example: STX
            // 'A' 'B' ETX L gives content 'A' 'B' ETX, whose LRC must equal L.
            byte[] content = new byte[pkg.Length - 2];
            Array.Copy(pkg, 1, content, 0, pkg.Length - 2);
            byte lrcByte = pkg[pkg.Length - 1];
            if (Common.CreateLrc(content) != lrcByte)
            {
                return ReceiveErrorCode.LrcError;
            }

            buffer = new byte[pkg.Length];
            Array.Copy(pkg, 0, buffer, 0, pkg.Length);

            byte[] ack;
            // Characters at offsets 3 to 5, decoded as Latin-1 so each byte maps to one character,
            // select the reply type; an A35 reply returns Ok without sending ACK.
            string responseType = Encoding.GetEncoding("iso-8859-1").GetString(pkg).Substring(3, 3);
            if (responseType == "A35") //InsertTranResp
            {
                return ReceiveErrorCode.Ok;
            }
            //回傳ACK
            ack = new byte[] { 0x06 };
            // Every other valid frame is acknowledged with a single 0x06 byte; a failed write
            // returns SendAckError even though buffer is already filled.
            _log.ConvertMessage(ack, Log.ConvertMessageTypeEnum.Send);
            _streamToServer = _tcpClient.GetStream();
            try
            {
                _streamToServer.Write(ack, 0, ack.Length);
            }
            catch (System.Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ReceiveErrorCode.SendAckError;
            }

            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Reads one JSON frame whose total size comes from its header, returns only the payload
        /// after the 15-byte header, then acknowledges with a 16-byte echo built the way SendJson
        /// expects its own acknowledgement; it has no cancellation check.
        /// </summary>
        public override ReceiveErrorCode ReceiveJson(out byte[] buffer, int timeout)
        {
            buffer = null;
            if (_tcpClient == null || !_tcpClient.Connected)
            {
                return ReceiveErrorCode.ConnectError;
            }
            if (_streamToServer == null)
            {
                _streamToServer = _tcpClient.GetStream();
            }

            int _receiveDataLength = 1000;
            byte[] readByte = new byte[_receiveDataLength];
            byte[] pkg = null;
            // Header size in bytes: PJ, a three-character field, six length digits, three index
            // digits and one next-package flag.
            int lenBefore = 15;
            int lenAfter = 0;
            bool initial = false;
            bool needBreakWhile = false;
            DateTime sendTime = DateTime.Now;

            while (true)
            {
                if ((DateTime.Now - sendTime).TotalMilliseconds > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }

                int len = -1;
                try
                {
                    if (_tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] checkConn = new byte[1];
                        if (_tcpClient.Client.Receive(checkConn, SocketFlags.Peek) == 0)
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, "Disconnected");
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                    }
                    if (_streamToServer.DataAvailable)
                    {
                        readByte = new byte[_receiveDataLength];
                        len = _streamToServer.Read(readByte, 0, _receiveDataLength);
                    }
                    else
                    {
                        len = 0;
                    }
                }
                catch (Exception)
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }

                if (len < 0)        //連線有異常
                {
                    return ReceiveErrorCode.ReceiveDataError;
                }
                //沒讀取到資料時繼續讀取
                else if (len == 0)      //沒讀取到資料
                {
                    if (initial == false || needBreakWhile == false)
                    {
                        continue;
                    }
                }

                if (len > 0)
                {
                    if (initial == false)
                    {
                        if (readByte.Length >= lenBefore)
                        {
                            // Bytes 5 to 10 of the first chunk hold the payload length as six
                            // ASCII digits, and adding the 15 header bytes gives the total to
                            // read. Example: "000120" makes lenAfter 135, and chunks of 100 and 35
                            // bytes bring it to 0.
                            byte[] lenByte = new byte[6];
                            Array.Copy(readByte, 5, lenByte, 0, 6);

                            string SubStr = Encoding.GetEncoding("iso-8859-1").GetString(lenByte);

                            try
                            {
                                // Length text that is not a number throws and is reported as
                                // ReceiveDataError.
                                lenAfter = Int32.Parse(SubStr) + lenBefore;
                            }
                            catch (Exception e)
                            {
                                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                                return ReceiveErrorCode.ReceiveDataError;
                            }

                            initial = true;
                        }
                        else
                        {
                            _log.WriteLog(Common.LogTypeEnum.ERROR, Encoding.UTF8.GetString(readByte));
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                    }
                    if (initial == true && needBreakWhile == false)
                    {
                        // Counts down the bytes still owed; a chunk that overshoots the declared
                        // length is rejected rather than split.
                        lenAfter = lenAfter - len;
                        if (lenAfter < 0)
                        {
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        else if (lenAfter == 0)
                        {
                            needBreakWhile = true;
                        }
                    }

                    byte[] dataBytes = new byte[len];
                    Array.Copy(readByte, 0, dataBytes, 0, len);
                    pkg = Common.ConcatArray(pkg, dataBytes);
                    if (initial == true && needBreakWhile == true)
                    {
                        break;
                    }
                }
            }

            _log.ConvertMessageJson(pkg, Log.ConvertMessageTypeEnum.Receive);
            // Strips the header so the caller sees only the payload; the header is reused below to
            // build the acknowledgement.
            buffer = new byte[pkg.Length - 15];
            Array.Copy(pkg, 15, buffer, 0, buffer.Length);
            // Same transformation as SendJson's expected reply: length "000001", next flag '0' and
            // payload 0x06, keeping the received index and leading fields.
            byte[] head = new byte[16];
            Array.Copy(pkg, 0, head, 0, 15);
            Array.Copy(new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x31 }, 0, head, 5, 6);
            head[head.Length - 2] = 0x30;
            head[head.Length - 1] = 0x06;

            _log.ConvertMessage(head, Log.ConvertMessageTypeEnum.Send);
            _streamToServer = _tcpClient.GetStream();
            try
            {
                _streamToServer.Write(head, 0, head.Length);
            }
            catch (System.Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                return ReceiveErrorCode.SendAckError;
            }
            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Waits at most one second for a single trailing byte and logs it if it comes; a timeout,
        /// peer close or exception just ends the wait, and nothing is reported to the caller.
        /// </summary>
        public override void ReceiveEot()
        {
            DateTime sendTime = DateTime.Now;
            byte[] readByte = new byte[1];
            while (true)
            {   //檢查 Terminal 是否 1秒內都沒收到 EOT
                if ((DateTime.Now - sendTime).TotalMilliseconds > 1000)
                {
                    break;
                }

                int reviceLength = -1;
                try
                {
                    if (_tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] checkConn = new byte[1];
                        if (_tcpClient.Client.Receive(checkConn, SocketFlags.Peek) == 0)
                        {
                            break;
                        }
                    }
                    if (_streamToServer.DataAvailable)
                    {
                        reviceLength = _streamToServer.Read(readByte, 0, 1);
                    }
                    else
                    {
                        reviceLength = 0;
                    }
                }
                catch (System.Exception)
                {
                    break;
                }

                if (reviceLength >= 0)
                {
                    if (reviceLength == 0)
                    {
                        continue;
                    }
                    _log.ConvertMessage(readByte, Log.ConvertMessageTypeEnum.Receive);
                }

                // One received byte or a negative length ends the wait; only zero keeps polling.
                break;
            }
        }

        /// <summary>
        /// Collects up to 16 bytes within one second and logs the buffer whatever arrived, so a
        /// short or missing reply is logged with its zero fill and never raised as an error.
        /// </summary>
        public override void ReceiveJsonEot()
        {
            int ackDataLength = 16;
            byte[] ackData = new byte[ackDataLength];
            int receiveLength = 0;
            DateTime sendTime = DateTime.Now;
            while (true)
            {
                if ((DateTime.Now - sendTime).TotalMilliseconds >
                    1000)
                {
                    break;
                }

                int tempReceiveLength = -1;

                try
                {
                    if (_tcpClient.Client.Poll(0, System.Net.Sockets.SelectMode.SelectRead))
                    {
                        byte[] checkConn = new byte[1];
                        if (_tcpClient.Client.Receive(checkConn, System.Net.Sockets.SocketFlags.Peek) == 0)
                        {
                            break;
                        }
                    }
                    if (_streamToServer.DataAvailable)
                    {
                        tempReceiveLength =
                            _streamToServer.Read(ackData, receiveLength, ackDataLength - receiveLength);
                    }
                    else
                    {
                        tempReceiveLength = 0;
                    }
                }
                catch (Exception)
                {
                    break;
                }

                if (tempReceiveLength < 0)
                {
                    break;
                }
                else if (tempReceiveLength == 0)
                {
                    continue;
                }
                else
                {
                    receiveLength += tempReceiveLength;
                    if (ackDataLength == receiveLength)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            _log.ConvertMessage(ackData, Log.ConvertMessageTypeEnum.Receive);
        }

        /// <summary>
        /// Disposes the stream before the client and nulls the stream so a later receive fetches a
        /// new one; the client reference stays set until the next Connect replaces it.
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
        /// Same teardown as Close.
        /// </summary>
        public override void CloseJson()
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
        /// Only Receive checks this flag; ReceiveJson and the send methods ignore it.
        /// </summary>
        public override void Cancel()
        {
            this.isCanceled = true;
        }

        /// <summary>
        /// Builds an 11-byte frame: STX, the nine ASCII bytes A14, FS, 1.62 and ETX, then the LRC.
        /// The LRC is computed before STX is prepended, which matches Receive's rule that it covers
        /// everything after STX through ETX.
        /// </summary>
        private byte[] packCancel()
        {
            byte[] request = new byte[11];
            string command = "A14\u001C1.62\u0003";
            byte lrc = Common.CreateLrc(Encoding.ASCII.GetBytes(command));
            command = "\u0002" + command;
            Encoding.ASCII.GetBytes(command).CopyTo(request, 0);
            request[10] = lrc;
            return request;
        }

        /// <summary>
        /// Prefixes a package with a 15-character ASCII header: PJ, 015, the byte length as six
        /// digits, the index as three digits, and 1 or 0 for whether another package follows.
        /// Example: a 120-byte package at index 1 with no follower gets PJ0150001200010. A null
        /// package returns null.
        /// </summary>
        internal byte[] packHead(byte[] package, int index, bool hasPackageNext)
        {
            if (package == null)
            {
                return null;
            }
            string header = "";
            header += "PJ";
            header += "015"; //cid
            header += package.Length.ToString("D6"); //package length
            header += index.ToString("D3"); //package index
            if (hasPackageNext)
            {
                header += "1"; //package next
            }
            else
            {
                header += "0";
            }
            byte[] headerByte = Encoding.UTF8.GetBytes(header);

            byte[] apiData = new byte[package.Length + headerByte.Length];
            System.Array.Copy(headerByte, 0, apiData, 0, headerByte.Length);
            System.Array.Copy(package, 0, apiData, headerByte.Length, package.Length);
            return apiData;
        }
    }
}

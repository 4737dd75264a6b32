/*
 * Exchanges framed messages with a terminal over a CustomerCommSetting channel, using either a
 * legacy frame format or a JSON frame format. Each send writes a frame and then polls the channel
 * for an acknowledgement, making up to three attempts with a 9-second wait each. Each receive
 * reads one byte at a time through a small state machine, checks the LRC and answers with an
 * acknowledgement. Cancel sets a flag that Receive checks on each pass; when it is set, Receive
 * writes a fixed cancel frame. Connect or ConnectJson must open the channel before the other calls
 * are made, and Close or CloseJson releases it.
 */
using System;
using System.Runtime.CompilerServices;
using POSLink2.CommSetting;
using System.Net.Sockets;

namespace POSLink2
{
    class PlExtraCommunication : PlCommunication
    {
        private Log _log;
        /// <summary>
        /// Set by Cancel. Receive checks it on each loop pass, clears it and writes one cancel
        /// frame, so several Cancel calls before the next pass produce only one frame.
        /// </summary>
        private bool isCanceled;
        /// <summary>
        /// Stays null when the terminal's setting is of another type; Close and CloseJson check for
        /// null, the other methods use it directly.
        /// </summary>
        private CommSetting.CustomerCommSetting _customerCommSetting;
        public PlExtraCommunication(Terminal terminal)
        {
            if (terminal.CommSetting is CommSetting.CustomerCommSetting)
            {
                _customerCommSetting = (CommSetting.CustomerCommSetting)terminal.CommSetting;
            }
            _log = terminal.Log;
        }

        /// <summary>
        /// Opens the channel; if Open throws, the message is logged and Close is called before
        /// Error is returned.
        /// </summary>
        public override ConnectErrorCode Connect()
        {
            try
            {
                _customerCommSetting.Open();
            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                _customerCommSetting.Close();
                return ConnectErrorCode.Error;
            }
            return ConnectErrorCode.Ok;
        }

        /// <summary>
        /// Same steps as Connect; the JSON protocol runs over the same channel.
        /// </summary>
        public override ConnectErrorCode ConnectJson()
        {
            try
            {
                _customerCommSetting.Open();
            }
            catch (Exception e)
            {
                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                _customerCommSetting.Close();
                return ConnectErrorCode.Error;
            }
            return ConnectErrorCode.Ok;
        }

        /// <summary>
        /// Writes the frame unchanged and waits for a one-byte reply: 0x06 returns Ok, 0x00 or 0x15
        /// makes the loop write the frame again, and any other byte returns ReceiveAckError. A
        /// write failure ends the call at once with SendDataError and is not retried.
        /// </summary>
        public override SendErrorCode Send(byte[] msg)
        {
            for (int i = 0; i < 3; i++) // retry
            {
                try
                {
                    _log.ConvertMessage(msg, Log.ConvertMessageTypeEnum.Send);
                    _customerCommSetting.Write(msg, 0, msg.Length);
                }
                catch (Exception)
                {
                    return SendErrorCode.SendDataError;
                }
                // One byte is enough because the reply is a single control byte.
                byte[] buffer = new byte[1];
                int recvLength = -1;
                DateTime start = DateTime.Now;
                do
                {
                    // The 9000 ms limit applies to each attempt, since start is reset before every
                    // wait. A timeout on the third attempt returns ReceiveAckTimeout; an earlier
                    // timeout moves on to the next attempt.
                    if ((DateTime.Now - start).TotalMilliseconds > 9000) // 9 seconds timeout
                    {
                        if (i == 2) // retry count = 3
                        {
                            return SendErrorCode.ReceiveAckTimeout;
                        }
                        else if (recvLength == 0)
                        {
                            // Clearing the buffer makes the byte checks below be skipped, so the
                            // loop goes straight to the next attempt.
                            buffer = null;
                        }
                        break;
                    }
                    recvLength = -1;
                    // A return of 0 means nothing has arrived yet and keeps the loop polling; a
                    // negative value ends the send.
                    recvLength = _customerCommSetting.Read(buffer, 0, 1);
                    if (recvLength < 0) // abnormal          
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                } while (recvLength == 0); // no response
                _log.ConvertMessage(buffer, Log.ConvertMessageTypeEnum.Receive);
                // Worked case: replies of 0x15, 0x15 and then 0x06 return Ok on the third attempt,
                // while three replies of 0x15 leave the loop and reach the final ReceiveAckError.
                if (buffer != null)
                {
                    if (buffer[0] == 0x06) // ack
                    {
                        return SendErrorCode.Ok;
                    }
                    else if (buffer[0] != 0x00 && buffer[0] != 0x15) // unknown or nak
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                }
            }
            // Reached only when the third attempt got 0x00 or 0x15.
            return SendErrorCode.ReceiveAckError;
        }

        /// <summary>
        /// Wraps the payload with packHeadAndLrc using the given index, then sends it with the same
        /// three-attempt, 9-second scheme as Send. The difference is that it expects a 16-byte
        /// acknowledgement frame rather than a single byte.
        /// </summary>
        public override SendErrorCode SendJson(byte[] msg, int index)
        {
            msg = packHeadAndLrc(msg, index, false);

            for (int i = 0; i < 3; i++) // retry
            {
                try
                {
                    _log.ConvertMessageJson(msg, Log.ConvertMessageTypeEnum.Send);
                    _customerCommSetting.Write(msg, 0, msg.Length);
                }
                catch (Exception)
                {
                    return SendErrorCode.SendDataError;
                }
                // 16 is the size of the expected acknowledgement: a 15-byte header plus the 0x06
                // byte.
                int bufferLength = 16;
                byte[] buffer = new byte[bufferLength];
                int recvLength = 0;
                DateTime start = DateTime.Now;
                while (true)
                {
                    TimeSpan span = DateTime.Now - start;
                    if (span.TotalMilliseconds > 9000) // 9 seconds timeout
                    {
                        // On timeout the partly filled buffer is logged; the bytes not yet
                        // received are still zero.
                        _log.ConvertMessage(buffer, Log.ConvertMessageTypeEnum.Receive);

                        if (i == 2) // retry count = 3
                        {
                            return SendErrorCode.ReceiveAckTimeout;
                        }
                        break;
                    }
                    int bufferRecvLength = -1;
                    // Reads into the unfilled tail of the buffer, so partial reads add up until
                    // all 16 bytes are in.
                    bufferRecvLength = _customerCommSetting.Read(buffer, recvLength, bufferLength - recvLength);
                    if (bufferRecvLength < 0) // abnormal          
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                    if (bufferRecvLength != 0)
                    {
                        recvLength = recvLength + bufferRecvLength;
                        if (recvLength == bufferLength)
                        {
                            break;
                        }
                    }
                }
                _log.ConvertMessage(buffer, Log.ConvertMessageTypeEnum.Receive);
                byte[] ackBytes = new byte[16];
                // The expected reply starts with the sent frame's 15-byte header without its
                // leading 0x02. The six length digits are then replaced with 000001 and the last
                // header character with 0, and 0x06 follows. Example: a 42-byte payload with index
                // 7 is sent with header PJ0150000420070, so the reply must be PJ0150000010070
                // followed by 0x06.
                Array.Copy(msg, 1, ackBytes, 0, 15);
                Array.Copy(new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x31 }, 0, ackBytes, 5, 6);
                ackBytes[ackBytes.Length - 2] = 0x30;
                ackBytes[ackBytes.Length - 1] = 0x06;
                // The last byte decides the branch: 0x06 requires the whole reply to match
                // exactly, 0x00 or 0x15 leads to another attempt, and any other byte fails. A
                // reply cut short by the timeout still has 0x00 in its last slot, so it also leads
                // to another attempt.
                if (buffer[buffer.Length - 1] == 0x06) // ack
                {
                    if (System.Text.Encoding.UTF8.GetString(buffer) == System.Text.Encoding.UTF8.GetString(ackBytes))
                    {
                        return SendErrorCode.Ok;
                    }
                    else
                    {
                        return SendErrorCode.ReceiveAckError;
                    }
                }
                else if (buffer[buffer.Length - 1] != 0x00 && buffer[buffer.Length - 1] != 0x15) // unknown or nak
                {
                    return SendErrorCode.ReceiveAckError;
                }
            }
            // Reached when the third attempt ends with 0x00 or 0x15 in the last byte.
            return SendErrorCode.ReceiveAckError;
        }

        /// <summary>
        /// Reads one frame, or a chain of frames, byte by byte until the exchange is complete or
        /// the overall timeout expires. A frame is 0x02, then data up to and including 0x03, then
        /// one LRC byte, and every frame that passes the LRC check is answered with 0x06. The
        /// timeout covers the whole exchange, not each frame.
        /// </summary>
        public override ReceiveErrorCode Receive(out byte[] buffer, int timeout)
        {
            buffer = null;
            byte[] recvBuffer = new byte[1];
            byte[] recvAllBuffer = null;
            bool isPacketStart = false;
            bool isPacketData = false;
            bool isLrc = false;
            DateTime start = DateTime.Now;
            while (true)
            {
                TimeSpan span = DateTime.Now - start;
                if (span.TotalMilliseconds > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
                // Checked before every read, so a Cancel made during a long wait is written to the
                // terminal while this loop keeps reading. A failed write is only logged.
                if (isCanceled)
                {
                    isCanceled = false;
                    byte[] cancelMessage = packCancel();
                    try
                    {
                        _log.ConvertMessage(cancelMessage, Log.ConvertMessageTypeEnum.Send);
                        _customerCommSetting.Write(cancelMessage, 0, cancelMessage.Length);
                    }
                    catch (Exception e)
                    {
                        _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    }
                }
                int length = -1;

                try
                {
                    length = _customerCommSetting.Read(recvBuffer, 0, 1);
                }
                catch (Exception e)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    return ReceiveErrorCode.ConnectError;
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
                    // The first byte of a frame must be 0x02; any other byte is logged and ends
                    // the call.
                    if (!isPacketStart) // received '['
                    {
                        if (recvBuffer[0] != 2)
                        {
                            byte[] logBuffer = new byte[length];
                            Array.Copy(recvBuffer, 0, logBuffer, 0, length);
                            _log.ConvertMessage(logBuffer, Log.ConvertMessageTypeEnum.Receive);
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        else
                        {
                            isPacketStart = true;
                        }
                    }
                    // The 0x02 byte also passes through this check but is not 0x03. Every byte up
                    // to 0x03 is stored as data, and the byte after 0x03 is taken as the LRC.
                    if (isPacketStart && (!isPacketData)) // received ']'
                    {
                        if (recvBuffer[0] == 3)
                        {
                            isPacketData = true;
                        }
                    }
                    else if ((isPacketStart & isPacketData) && (!isLrc))
                    {
                        isLrc = true;
                    }

                    byte[] recvAppendBuffer = new byte[length];
                    Array.Copy(recvBuffer, 0, recvAppendBuffer, 0, length);
                    // recvAllBuffer collects the current frame, from 0x02 through the LRC byte.
                    recvAllBuffer = Common.ConcatArray(recvAllBuffer, recvAppendBuffer);

                    // receive [SET][I2TO][CRLF][]././^
                    if (isPacketStart & isPacketData & isLrc)
                    {
                        _log.ConvertMessage(recvAllBuffer, Log.ConvertMessageTypeEnum.Receive);

                        // The LRC is computed over everything between the leading 0x02 and the LRC
                        // byte, so the 0x03 is included.
                        byte[] content = new byte[recvAllBuffer.Length - 2];
                        Array.Copy(recvAllBuffer, 1, content, 0, recvAllBuffer.Length - 2);
                        byte lrc = recvAllBuffer[recvAllBuffer.Length - 1];
                        if (Common.CreateLrc(content) != lrc)
                        {
                            return ReceiveErrorCode.LrcError;
                        }
                        // append receive data to buffer
                        if (buffer == null)
                        {
                            // The first frame is kept whole.
                            buffer = new byte[recvAllBuffer.Length];
                            Array.Copy(recvAllBuffer, 0, buffer, 0, recvAllBuffer.Length);
                        }
                        else
                        {
                            // For each later frame, the stored message loses its last two bytes
                            // (0x03 and the LRC). The new frame then adds its bytes from index 3
                            // up to and including its 0x03, which skips its 0x02 and the two bytes
                            // after it.
                            byte[] old = new byte[buffer.Length];
                            Array.Copy(buffer, 0, old, 0, buffer.Length);
                            buffer = new byte[old.Length + recvAllBuffer.Length - 5];
                            Array.Copy(old, 0, buffer, 0, old.Length - 2);
                            Array.Copy(recvAllBuffer, 3, buffer, old.Length - 2, recvAllBuffer.Length - 4);
                        }

                        // The acknowledgement is sent only after the LRC check passes; a bad LRC
                        // returns LrcError without any reply.
                        byte[] ackBuffer = new byte[] { 0x06 };
                        _log.ConvertMessage(ackBuffer, Log.ConvertMessageTypeEnum.Send);
                        try
                        {
                            _customerCommSetting.Write(ackBuffer, 0, ackBuffer.Length);
                        }
                        catch (Exception)
                        {
                            return ReceiveErrorCode.SendAckError;
                        }

                        // Compares the characters at offsets 3 to 5 of the collected message. A
                        // match with A35 ends the exchange at once, whatever byte follows the
                        // 0x02.
                        if (System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer).Substring(3, 3) == "A35")
                        {
                            return ReceiveErrorCode.Ok;
                        }
                        else if (recvAllBuffer[1] != '1') // last packet
                        {
                            // Any byte other than '1' after the 0x02 ends the loop, and the merged
                            // buffer is returned with Ok.
                            break;
                        }
                        // is '1' case format: [SET][I1  ][CRLF][]0.2.^, wait for the next packet
                        isPacketStart = false;
                        isPacketData = false;
                        isLrc = false;
                        recvAllBuffer = null;
                    }
                }
            }
            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Reads one JSON frame byte by byte: 0x02, a 15-byte header, a data block, and one LRC
        /// byte, with no 0x03 marker. The data length is the six digits at header offsets 5 to 10.
        /// Only the data block is returned, after the LRC check and a 16-byte acknowledgement.
        /// </summary>
        public override ReceiveErrorCode ReceiveJson(out byte[] buffer, int timeout)
        {
            buffer = null;
            byte[] recvBuffer = new byte[1];
            byte[] recvAllBuffer = null;
            bool isPacketStart = false;
            bool isPacketHead = false;
            bool isPacketData = false;
            bool isLrc = false;
            // Holds the header in the same layout that packHeadAndLrc writes.
            byte[] recvBufferHead = new byte[15];
            int recvBufferHeadLength = 0;
            byte[] dataContent = null;
            int recvDataContentLength = 0;
            byte[] dataLrc = new byte[1];
            DateTime start = DateTime.Now;
            while (true)
            {
                TimeSpan span = DateTime.Now - start;
                if (span.TotalMilliseconds > timeout)
                {
                    return ReceiveErrorCode.ReceiveDataTimeout;
                }
                int length = -1;
                try
                {
                    length = _customerCommSetting.Read(recvBuffer, 0, 1);
                }
                catch (Exception e)
                {
                    _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                    return ReceiveErrorCode.ConnectError;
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
                    if (!isPacketStart) 
                    {
                        if (recvBuffer[0] != 2)
                        {
                            _log.ConvertMessage(recvBuffer, Log.ConvertMessageTypeEnum.Receive);
                            return ReceiveErrorCode.ReceiveDataError;
                        }
                        else
                        {
                            isPacketStart = true;
                        }
                    }
                    else if(!isPacketHead)
                    {
                        Array.Copy(recvBuffer, 0, recvBufferHead, recvBufferHeadLength, length);
                        // The count is compared before it is incremented, so this branch fires on
                        // the 15th header byte, when the header is full.
                        if (recvBufferHeadLength == recvBufferHead.Length - 1) // check buffer full
                        {
                            //get data content bytes
                            try
                            {
                                byte[] dataLength = new byte[6];
                                Array.Copy(recvBufferHead, 5, dataLength, 0, dataLength.Length);
                                // Example: header PJ0150000420070 gives the digits 000042, so a
                                // 42-byte data block is expected. Non-digit text makes Int32.Parse
                                // throw, and the call returns ReceiveDataError.
                                dataContent = new byte[Int32.Parse(System.Text.Encoding.ASCII.GetString(dataLength))];
                            }
                            catch (Exception e)
                            {
                                _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                                return ReceiveErrorCode.ReceiveDataError;
                            }
                                
                            isPacketHead = true;
                        }
                        recvBufferHeadLength += length;
                    }
                    else if (!isPacketData)
                    {
                        Array.Copy(recvBuffer, 0, dataContent, recvDataContentLength, length);
                        // Same compare-before-increment pattern: the flag is set on the last data
                        // byte, so the next byte goes to the LRC branch.
                        if (recvDataContentLength == dataContent.Length - 1) // check data content buffer full
                        {
                            isPacketData = true;
                        }
                        recvDataContentLength += length;
                    }
                    else if (!isLrc)
                    {
                        Array.Copy(recvBuffer, 0, dataLrc, 0, 1);
                        isLrc = true;
                    }

                    byte[] recvAppendBuffer = new byte[length];
                    Array.Copy(recvBuffer, 0, recvAppendBuffer, 0, length);
                    recvAllBuffer = Common.ConcatArray(recvAllBuffer, recvAppendBuffer);

                    // received json format: [SET][I2TO|0015000000000|<data content>][CRLF][]././^
                    if (isPacketStart & isPacketHead & isPacketData & isLrc)
                    {
                        _log.ConvertMessageJson(recvAllBuffer, Log.ConvertMessageTypeEnum.Receive);

                        // The frame is rebuilt from the stored header, data and LRC. The LRC check
                        // then covers header plus data, which is how packHeadAndLrc computes it.
                        recvAllBuffer = new byte[1 + recvBufferHead.Length + dataContent.Length + 1];
                        recvAllBuffer[0] = 0x02;
                        Array.Copy(recvBufferHead, 0, recvAllBuffer, 1, recvBufferHead.Length);
                        Array.Copy(dataContent, 0, recvAllBuffer, 1 + recvBufferHead.Length, dataContent.Length);
                        Array.Copy(dataLrc, 0, recvAllBuffer, recvAllBuffer.Length - 1, 1);

                        byte[] content = new byte[recvAllBuffer.Length - 2];
                        Array.Copy(recvAllBuffer, 1, content, 0, recvAllBuffer.Length - 2);
                        byte lrc = recvAllBuffer[recvAllBuffer.Length - 1];
                        if (Common.CreateLrc(content) != lrc)
                        {
                            return ReceiveErrorCode.LrcError;
                        }
                        // append receive data to buffer
                        buffer = new byte[dataContent.Length];
                        Array.Copy(dataContent, 0, buffer, 0, buffer.Length);

                        // The acknowledgement has the layout SendJson expects: the received header
                        // with its length digits replaced by 000001 and its last character by 0,
                        // followed by 0x06.
                        byte[] ackBuffer = new byte[16];
                        Array.Copy(recvAllBuffer, 1, ackBuffer, 0, 15);
                        Array.Copy(new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x31 }, 0, ackBuffer, 5, 6);
                        ackBuffer[ackBuffer.Length - 2] = 0x30;
                        ackBuffer[ackBuffer.Length - 1] = 0x06;
                        _log.ConvertMessage(ackBuffer, Log.ConvertMessageTypeEnum.Send);
                        try
                        {
                            _customerCommSetting.Write(ackBuffer, 0, ackBuffer.Length);
                        }
                        catch (Exception)
                        {
                            return ReceiveErrorCode.SendAckError;
                        }
                        // Unlike Receive, this method reads only one frame per call.
                        break;
                    }
                }
            }
            return ReceiveErrorCode.Ok;
        }

        /// <summary>
        /// Waits up to 9 seconds for one trailing byte and logs it; nothing is returned, so the
        /// byte's value does not reach the caller.
        /// </summary>
        public override void ReceiveEot()
        {
            DateTime start = DateTime.Now;
            byte[] recvBuffer = new byte[1];
            while (true)
            {
                TimeSpan span = DateTime.Now - start;
                if (span.TotalMilliseconds > 9000) // 9 sec
                {
                    return;
                }
                int length = -1;
                try
                {
                    length = _customerCommSetting.Read(recvBuffer, 0, 1);
                }
                catch (Exception e)
                {
                    // A read failure leaves length at -1, which ends the loop the same way a
                    // received byte does, and the unchanged buffer is logged.
                    _log.WriteLog(Common.LogTypeEnum.ERROR, e.Message);
                }
                if (length == 0)
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            _log.ConvertMessage(recvBuffer, Log.ConvertMessageTypeEnum.Receive);
        }

        /// <summary>
        /// Waits up to 9 seconds for a 16-byte trailing frame, the size of a JSON acknowledgement,
        /// adding up partial reads. Whatever has arrived by then is logged.
        /// </summary>
        public override void ReceiveJsonEot()
        {
            int bufferLength = 16;
            byte[] buffer = new byte[bufferLength];
            int recvLength = 0;

            DateTime start = DateTime.Now;
            while (true)
            {
                TimeSpan span = DateTime.Now - start;
                if (span.TotalMilliseconds > 9000)
                {
                    break;
                }
                int bufferRecvLength = -1;
                bufferRecvLength = _customerCommSetting.Read(buffer, recvLength, bufferLength - recvLength);
                if (bufferRecvLength < 0) // abnormal          
                {
                    break;
                }
                else if(bufferRecvLength == 0) // no response, continue read
                {
                    continue;
                }
                else
                {
                    recvLength = recvLength + bufferRecvLength;
                    if (recvLength == bufferLength)
                    {
                        break;
                    }
                }
            }
            _log.ConvertMessage(buffer, Log.ConvertMessageTypeEnum.Receive);
        }

        /// <summary>
        /// Close and CloseJson release the same channel.
        /// </summary>
        public override void Close()
        {
            if (_customerCommSetting != null)
            {
                _customerCommSetting.Close();
            }
        }

        public override void CloseJson()
        {
            if (_customerCommSetting != null)
            {
                _customerCommSetting.Close();
            }
        }

        /// <summary>
        /// Only sets the flag, and Receive writes the cancel frame. A Cancel made while no Receive
        /// is running therefore takes effect in the next Receive call; ReceiveJson does not check
        /// the flag.
        /// </summary>
        public override void Cancel()
        {
            isCanceled = true;
        }

        /// <summary>
        /// Builds an 11-byte frame: 0x02, then the nine fixed ASCII characters ending in 0x03, then
        /// an LRC computed over those nine characters without the 0x02.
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

        /// <summary>
        /// pack head and lrc
        /// </summary>
        /// <param name="package"></param>
        /// <param name="index"></param>
        /// <param name="hasPackageNext"> has package next or not</param>
        /// <returns></returns>
        internal byte[] packHeadAndLrc(byte[] package, int index, bool hasPackageNext)
        {
            if (package == null)
            {
                return null;
            }
            string overallString = "";

            // The header is 15 ASCII characters: PJ, 015, the payload length as six digits, the
            // index as three digits, and 0.
            overallString += "PJ";
            overallString += "015";
            // The length is the payload's byte count, zero-padded; for example, 42 bytes and index
            // 7 give PJ0150000420070.
            overallString += package.Length.ToString("D6");
            overallString += index.ToString("D3");
            overallString += "0";
            overallString += System.Text.Encoding.UTF8.GetString(package);
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(overallString);
            // The LRC covers header and payload but not the 0x02. The 0x02 is added in front next,
            // and the LRC at the end, so the frame is two bytes longer than buff.
            byte crcByte = Common.CreateLrc(buff);

            byte[] buffer = null;
            buffer = new byte[buff.Length + 2];
            buffer[0] = 0x02;
            Array.Copy(buff, 0, buffer, 1, buff.Length);
            buffer[buffer.Length - 1] = crcByte;

            return buffer;
        }

    }
}

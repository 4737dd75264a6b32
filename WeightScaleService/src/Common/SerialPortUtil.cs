/*
 * Thin wrapper over System.IO.Ports.SerialPort built from string settings. Callers open the port,
 * attach DataReceived handlers and write text or bytes.
 */
using System;
using System.IO.Ports;

namespace Common
{
    /// <summary>
    /// 串口操作
    /// </summary>
    public class SerialPortUtil
    {
        public SerialPort comPort;

        public SerialPortUtil(string name, string baud, string parity, string dataBits, string stopBits)
        {
            // Parity and StopBits are parsed by enum name ignoring case, such as "none" or "One".
            // Non-numeric baud or data bits throw FormatException, and unknown enum names throw
            // ArgumentException.
            comPort = new SerialPort(name, int.Parse(baud), (Parity)Enum.Parse(typeof(Parity), parity, true), int.Parse(dataBits), (StopBits)Enum.Parse(typeof(StopBits), stopBits, true));
        }

        public bool RTSEnable
        {
            get { return comPort.RtsEnable; }
            set { comPort.RtsEnable = value; }
        }

        /// <summary>
        /// Opening or closing does nothing when the port is already in that state, so repeated
        /// calls are harmless.
        /// </summary>
        public void OpenPort()
        {
            if (!comPort.IsOpen)
            {
                comPort.Open();
            }
        }

        public void ClosePort()
        {
            if (comPort.IsOpen)
            {
                comPort.Close();
            }
        }

        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, not the caller's thread.
        /// </summary>
        public void AddDataReceivedEvent(SerialDataReceivedEventHandler handler)
        {
            comPort.DataReceived += handler;
        }

        public void WriteData(string data)
        {
            comPort.Write(data);
        }

        public void WriteData(byte[] data)
        {
            comPort.Write(data, 0, data.Length);
        }

        public void WriteData(byte[] data, int offset, int count)
        {
            comPort.Write(data, offset, count);
        }
    }
}

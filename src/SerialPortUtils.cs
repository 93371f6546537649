using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace SerialPort_Dll_ns
{
    /// <summary>
    /// The settings that InitalSerialPort takes, converted from their texts by TransferData.
    /// </summary>
    public static class SerialPortSource
    {
        public static int BauValue = 9600;
        public static int DataBit = 8;
        public static Parity CheckBit = Parity.None;
        public static StopBits StopBit = StopBits.One;

        /// <summary>
        /// Converts the baud rate, stop bits ("1", "1.5", "2"), parity ("None", "Odd", "Even",
        /// "Mark", "Space") and data bits. Returns false, and keeps the earlier values, when a
        /// text does not convert.
        /// </summary>
        public static bool TransferData(ref string strBauValue, ref string strStopBit, ref string strCheckBit, ref string strDataBit)
        {
            int nBau, nData;
            Parity parity;
            StopBits stopBits;
            switch (strStopBit)
            {
                case "1": stopBits = StopBits.One; break;
                case "1.5": stopBits = StopBits.OnePointFive; break;
                case "2": stopBits = StopBits.Two; break;
                default: return false;
            }
            if (!Int32.TryParse(strBauValue, out nBau) || !Int32.TryParse(strDataBit, out nData)
                || !Enum.TryParse(strCheckBit, true, out parity))
            {
                return false;
            }
            BauValue = nBau;
            DataBit = nData;
            CheckBit = parity;
            StopBit = stopBits;
            return true;
        }
    }

    /// <summary>
    /// One serial port at a time. What arrives is handed to delegateRecvInfo1 from a reading
    /// thread.
    /// </summary>
    public static class SerialPortUtils
    {
        public static LorreVex.delegateRecvInfo1 delegateRecvInfo1;
        static SerialPort serialPort;

        public static void UpdateSerialPort(ref List<string> list)
        {
            list.Clear();
            list.AddRange(SerialPort.GetPortNames());
        }

        /// <summary>
        /// Opens the port in place of one opened before. Returns false, and keeps the earlier
        /// port, when it does not open.
        /// </summary>
        public static bool InitalSerialPort(string name, int nBauValue, int nDataBit, Parity checkBit, StopBits stopBit)
        {
            try
            {
                SerialPort port = new SerialPort(name, nBauValue, checkBit, nDataBit, stopBit);
                port.ReadTimeout = 100;
                port.Open();
                CloseSerialPort();
                serialPort = port;
                Thread thread = new Thread(() => ReadLoop(port));
                thread.IsBackground = true;
                thread.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Polls rather than waits for DataReceived, which Mono does not raise.
        private static void ReadLoop(SerialPort port)
        {
            byte[] buffer = new byte[4096];
            while (port.IsOpen)
            {
                try
                {
                    int nRead = port.Read(buffer, 0, buffer.Length);
                    if (nRead > 0 && delegateRecvInfo1 != null)
                    {
                        delegateRecvInfo1(Encoding.ASCII.GetString(buffer, 0, nRead));
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        public static void SendData(string Data)
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Write(Data);
            }
        }

        /// <summary>
        /// Returns true when an open port was closed.
        /// </summary>
        public static bool CloseSerialPort()
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                return false;
            }
            try
            {
                serialPort.Close();
                serialPort = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Carries text over TCP. TCPIPClient connects, writes ASCII and reads on a background thread,
 * passing each chunk it reads to a callback. BX_TCPIP wraps it, forwards received text to its
 * public delegate and, while logging is on, logs both directions through Log.Write. Chunks follow
 * the socket, not the protocol: one reply may come in several pieces, or several replies in one,
 * and the receiver must join them.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TCPIP_Class
{
    /// <summary>
    /// A TCP client that hands each piece of text that arrives to the receiver given at connect.
    /// </summary>
    public class TCPIPClient
    {
        TcpClient tcpClient;

        public bool Connect(string strIP, int nPort, Action<string> recv)
        {
            // Any earlier link is closed first, so a repeated Connect replaces it instead of
            // keeping two sockets.
            Close();
            try
            {
                tcpClient = new TcpClient();
                tcpClient.Connect(strIP, nPort);
            }
            catch (Exception)
            {
                // Left null on failure, which makes Send do nothing until a later Connect
                // succeeds.
                tcpClient = null;
                return false;
            }
            NetworkStream stream = tcpClient.GetStream();
            Thread thread = new Thread(() => ReadLoop(stream, recv));
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        private void ReadLoop(NetworkStream stream, Action<string> recv)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int nRead;
                // Read returns 0 when the peer closes the connection. Close disposes the stream,
                // which makes a pending Read throw. Either way the loop ends.
                while ((nRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // The callback runs on this reader thread, not on the caller's. Bytes above
                    // 127 decode as question marks.
                    recv(Encoding.ASCII.GetString(buffer, 0, nRead));
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
        }

        public void Send(string strData)
        {
            if (tcpClient != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(strData);
                tcpClient.GetStream().Write(bytes, 0, bytes.Length);
            }
        }

        public void Close()
        {
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }
        }
    }
}

namespace DebugConsole
{
    /// <summary>
    /// The traffic log: one line on standard output for each piece sent or received, with the
    /// line ends shown as \r and \n.
    /// </summary>
    public static class Log
    {
        public static void Write(string strWhat, string strData)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, strWhat, strData.Replace("\r", "\\r").Replace("\n", "\\n"));
        }
    }
}

namespace BX_TCPIP_Space
{
    using DebugConsole;
    using TCPIP_Class;

    public class BX_TCPIP
    {
        public LorreVex.delegateRecvInfo1 delegateRecvInfo1;
        TCPIPClient tcpClient = new TCPIPClient();
        bool bLogON = false;

        public bool connectTCP(string strIP, string strPort)
        {
            int nPort;
            // The port text must parse as an integer before a connection is tried; otherwise the
            // result is false and the link is untouched.
            return Int32.TryParse(strPort, out nPort) && tcpClient.Connect(strIP, nPort, Recv);
        }

        private void Recv(string strData)
        {
            if (bLogON)
            {
                Log.Write("Recv", strData);
            }
            if (delegateRecvInfo1 != null)
            {
                delegateRecvInfo1(strData);
            }
        }

        public void sendData(string strData)
        {
            if (bLogON)
            {
                Log.Write("Send", strData);
            }
            tcpClient.Send(strData);
        }

        public void UnConnect()
        {
            tcpClient.Close();
        }

        public void SetLogON(bool bLogONIn)
        {
            bLogON = bLogONIn;
        }
    }
}

/*
 * Runs IxroTec against a device stub process, over TCP and over a serial port made by socat.
 * DeviceStandIn is a class fixture: xUnit starts one stub per test class, passes the same instance
 * to each LinkTests constructor and disposes it after the class's last test. Tests register a
 * BlockingCollection as the receive callback and use Exchange to send one frame and gather its
 * reply. The replies are parsed only after the link is closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BX_struct_space;
using LorreVex;
using Xunit;

namespace LorreVex.Tests
{
    /// <summary>
    /// Runs stubs/device_stub.py on a free port for the tests of a class.
    /// </summary>
    public class DeviceStandIn : IDisposable
    {
        /// <summary>
        /// Picked before the constructor body runs, because field initialisers run first.
        /// </summary>
        public readonly int nPort = FreePort();
        readonly Process process;

        public DeviceStandIn()
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binary's folder toward the root until a folder holding
            // stubs/device_stub.py is found.
            while (!File.Exists(Path.Combine(strDir, "stubs", "device_stub.py")))
            {
                strDir = Path.GetDirectoryName(strDir.TrimEnd('/'));
            }
            process = Process.Start(new ProcessStartInfo("python3", Path.Combine(strDir, "stubs", "device_stub.py") + " " + nPort) { UseShellExecute = false });
            // Tries up to 50 times, 100 ms apart, until the stub accepts a connection. If it never
            // does, the constructor still returns, and the tests then fail on their own connects.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", nPort))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port. The listener stops again, so the stub,
            // or the refused-connection test, can use that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        /// <summary>
        /// Sends a frame and returns the reply that reached the RegistEvent1 callback.
        /// </summary>
        public static string Exchange(IxroTec ixroTec, BlockingCollection<string> pieces, string strFrame)
        {
            ixroTec.SendData(strFrame);
            string strReply = "", strPiece;
            // Joins pieces until the text ends with a line end, or until no piece comes within
            // 3000 ms; then the partial or empty text is returned.
            while (!strReply.EndsWith("\r\n") && pieces.TryTake(out strPiece, 3000))
            {
                strReply += strPiece;
            }
            return strReply;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class LinkTests : IClassFixture<DeviceStandIn>
    {
        readonly DeviceStandIn device;

        public LinkTests(DeviceStandIn deviceIn)
        {
            device = deviceIn;
        }

        [Fact]
        public void TcpLink_SetsAnLedAndReadsItBack_LoggingOnlyWhileOn()
        {
            IxroTec ixroTec = new IxroTec();
            Assert.True(ixroTec.connectTCPIP("127.0.0.1", device.nPort));
            BlockingCollection<string> pieces = new BlockingCollection<string>();
            delegateRecvInfo1 recv = pieces.Add;
            ixroTec.RegistEvent1(ref recv);
            ixroTec.SetCoeff(2);
            _stuGenerSoftCh stuLED = new _stuGenerSoftCh { nCh = 3, nCurrentMax = 0.25, nBrightAON = 200, nBrightFLA = 100 };
            Assert.Equal("c0AOK\r\n", DeviceStandIn.Exchange(ixroTec, pieces, ixroTec.SetLED3(stuLED)));

            // Log.Write writes to Console.Out, so this captures the traffic log, including the
            // lines the reader thread writes.
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            ixroTec.LogON(true);
            // Exchange returns only once the full reply is in, and the assertions below expect
            // both the Send and the Recv line of this read.
            string strReply = DeviceStandIn.Exchange(ixroTec, pieces, ixroTec.ReadLED(3));
            ixroTec.LogON(false);
            string strVersionReply = DeviceStandIn.Exchange(ixroTec, pieces, ixroTec.getDeviceVersion());
            Console.SetOut(stdout);
            ixroTec.UnconnectTCP();

            _stuReturnRes2 stuRes = new _stuReturnRes2();
            Assert.True(ixroTec.getreadstatus(ref strReply, ref stuRes));
            Assert.Equal(eReadG.LEDParm, stuRes.eRead);
            Assert.Equal(0.25, stuRes.stuGenerSoftCh.nCurrentMax, 3);
            Assert.Equal(100, stuRes.stuGenerSoftCh.nBrightFLA);
            string strVersion = "";
            Assert.True(ixroTec.getDeviceVersion(strVersionReply, ref strVersion));
            Assert.NotEmpty(strVersion);
            // The escaped \r\n is how Log.Write shows the line end.
            Assert.Contains("Send c0B3\\r\\n", log.ToString());
            Assert.Contains("Recv c0B3,", log.ToString());
            // The version exchange ran after logging was switched off, so none of its traffic may
            // appear.
            Assert.DoesNotContain("c0V", log.ToString());
        }

        [Fact]
        public void TcpLink_RefusedConnection_ReturnsFalseAndSendsNothing()
        {
            IxroTec ixroTec = new IxroTec();
            // A fresh free port has no listener, so the connect is refused. The SendData that
            // follows must return without throwing.
            Assert.False(ixroTec.connectTCPIP("127.0.0.1", DeviceStandIn.FreePort()));
            ixroTec.SendData(ixroTec.SaveFlash());
        }

        [Fact]
        public void SerialLink_ListsOpensAndCarriesATimingTableBack()
        {
            string strPort = "/dev/ttyUSB" + device.nPort;
            // socat links a raw pseudo-terminal at strPort to the stub's TCP port, so serial
            // traffic reaches the same stub.
            using (Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + strPort + " tcp:127.0.0.1:" + device.nPort))
            {
                for (int i = 0; i < 50 && !File.Exists(strPort); i++)
                {
                    Thread.Sleep(100);
                }
                IxroTec ixroTec = new IxroTec();
                List<string> list = new List<string> { "stale" };
                // Expected to replace the list's contents rather than add to them, so the stale
                // entry must be gone.
                ixroTec.UpdateSerialPort(ref list);
                Assert.Contains(strPort, list);
                Assert.DoesNotContain("stale", list);

                Assert.True(ixroTec.openSerialPort(strPort, "9600", "1", "None", "8"));
                BlockingCollection<string> pieces = new BlockingCollection<string>();
                delegateRecvInfo1 recv = pieces.Add;
                ixroTec.RegistEvent1(ref recv);
                _stuPulseCurve stuLight = new _stuPulseCurve(0) { strName = "Light4" };
                stuLight.list_stuPulse.Add(new _stuPulse { nDelay = 100, nWidth = 300 });
                stuLight.list_stuPulse.Add(new _stuPulse { nDelay = 900, nWidth = 50 });
                List<_stuPulseCurve> listCurves = new List<_stuPulseCurve> { new _stuPulseCurve(0) { strName = "Trig2" }, stuLight };
                Assert.Equal("c0MOK\r\n", DeviceStandIn.Exchange(ixroTec, pieces, ixroTec.MultChParm(listCurves)));
                string strReply = DeviceStandIn.Exchange(ixroTec, pieces, ixroTec.ReadChange(2));
                // The port closes before socat is killed. Closing returns true only for an open
                // port.
                Assert.True(ixroTec.closeSerialPort());
                socat.Kill();

                _stuReturnRes2 stuRes = new _stuReturnRes2();
                Assert.True(ixroTec.getreadstatus(ref strReply, ref stuRes));
                Assert.Equal(eReadG.Change, stuRes.eRead);
                Assert.Equal("Trig2", stuRes.list_stuPulseCurve[0].strName);
                _stuPulseCurve stuBack = stuRes.list_stuPulseCurve.Find(stu => stu.strName == "Light4");
                Assert.Equal(stuLight.list_stuPulse, stuBack.list_stuPulse);
            }
        }

        [Fact]
        public void SerialLink_MissingOrEmptyPortName_DoesNotOpen()
        {
            IxroTec ixroTec = new IxroTec();
            Assert.False(ixroTec.openSerialPort("/dev/ttyUSB-none", "9600", "1", "None", "8"));
            Assert.False(ixroTec.openSerialPort("", "9600", "1", "None", "8"));
            // Closing a port that never opened gives false.
            Assert.False(ixroTec.closeSerialPort());
        }
    }
}

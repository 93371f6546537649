/*
 * Runs one controller session from the command line. It opens a serial or TCP link from the
 * arguments and registers Recv as the reply callback. It then sends an LED setting, its read-back,
 * a timing table, that table's read-back and a version request. Send and Recv run on different
 * threads and share only replyEvent: Send blocks after each frame until Recv has seen a piece
 * ending in a line end, so frames go out strictly one at a time. The "setip" argument opens no
 * link and only shows the network settings dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BX_LIB_Spac;
using BX_struct_space;
using LorreVex;

/// <summary>
/// Sets an LED channel and a timing table through LorreVex.IxroTec, reads them back and prints
/// what the parser makes of the replies.
/// Usage: Example.exe tcp HOST PORT | Example.exe serial PORTNAME | Example.exe setip
/// </summary>
class Program
{
    static IxroTec ixroTec = new IxroTec();
    /// <summary>
    /// Auto-reset, so each Set releases one waiting Send. A Set that arrives after Send has timed
    /// out stays pending and ends the next wait at once.
    /// </summary>
    static AutoResetEvent replyEvent = new AutoResetEvent(false);

    static int Main(string[] args)
    {
        if (args[0] == "setip")
        {
            ixroTec.setIPParm();
            return 0;
        }
        // Serial links use the fixed setting strings shown. Otherwise args[1] is the host and
        // args[2] the port, and Int32.Parse throws if the port is not a number.
        bool bOpen = args[0] == "serial" ? ixroTec.openSerialPort(args[1], "9600", "1", "None", "8")
            : ixroTec.connectTCPIP(args[1], Int32.Parse(args[2]));
        if (!bOpen)
        {
            Console.WriteLine("The link did not open.");
            return 1;
        }
        delegateRecvInfo1 recv = Recv;
        ixroTec.RegistEvent1(ref recv);

        _stuGenerSoftCh stuLED = new _stuGenerSoftCh { nCh = 1, eMode = eTriggerMode.AON, nCurrentMax = 0.5, nBrightAON = 200, nBrightFLA = 100 };
        Send(ixroTec.SetLED3(stuLED));
        Send(ixroTec.ReadLED(1));

        _stuPulseCurve stuLight1 = new _stuPulseCurve(0) { strName = "Light1" };
        stuLight1.list_stuPulse.Add(new _stuPulse { nDelay = 0, nWidth = 500 });
        stuLight1.list_stuPulse.Add(new _stuPulse { nDelay = 1000, nWidth = 500 });
        _stuPulseCurve stuLight2 = new _stuPulseCurve(0) { strName = "Light2" };
        stuLight2.list_stuPulse.Add(new _stuPulse { nDelay = 500, nWidth = 400 });
        // Trig1 carries no pulses. Light1 gets two pulses, 0+500 and 1000+500, and Light2 gets
        // one, 500+400.
        Send(ixroTec.MultChParm(new List<_stuPulseCurve> { new _stuPulseCurve(0) { strName = "Trig1" }, stuLight1, stuLight2 }));
        Send(ixroTec.ReadChange(1));
        Send(ixroTec.getDeviceVersion());

        if (args[0] == "serial")
        {
            ixroTec.closeSerialPort();
        }
        else
        {
            ixroTec.UnconnectTCP();
        }
        return 0;
    }

    static void Send(string strFrame)
    {
        Console.Write("send: " + strFrame);
        ixroTec.SendData(strFrame);
        // The frame already ends in a line end, so Console.Write is enough. After 2000 ms without
        // a complete reply, the program goes on to the next frame.
        if (!replyEvent.WaitOne(2000))
        {
            Console.WriteLine("no reply");
        }
    }

    static void Recv(string strData)
    {
        Console.Write("recv: " + strData);
        _stuReturnRes2 stuRes = new _stuReturnRes2();
        string strVersion = "";
        // The text is tried first as a status or parameter reply, and only when getreadstatus
        // refuses it is it tried as a version reply.
        if (ixroTec.getreadstatus(ref strData, ref stuRes))
        {
            Print(stuRes);
        }
        else if (ixroTec.getDeviceVersion(strData, ref strVersion))
        {
            Console.WriteLine("  version: " + strVersion);
        }
        // A reply can be split across pieces, so only the piece that ends with the line end
        // releases Send.
        if (strData.EndsWith("\r\n"))
        {
            replyEvent.Set();
        }
    }

    static void Print(_stuReturnRes2 stuRes)
    {
        if (stuRes.eRead == eReadG.LEDParm)
        {
            _stuGenerSoftCh stu = stuRes.stuGenerSoftCh;
            Console.WriteLine("  LED channel {0}: {1} {2:0.000} A, AON {3}, FLA {4}, brightness {5}/{6}",
                stu.nCh, stu.eMode, stu.nCurrentMax, stu.nAONMax, stu.nFLAMax, stu.nBrightAON, stu.nBrightFLA);
        }
        else if (stuRes.eRead == eReadG.Change)
        {
            foreach (_stuPulseCurve stuCurve in stuRes.list_stuPulseCurve)
            {
                // A read-back table holds every channel, so light curves without pulses are
                // skipped, while trigger curves are always printed.
                if (stuCurve.strName.StartsWith("Trig") || stuCurve.list_stuPulse.Count > 0)
                {
                    Console.Write("  " + stuCurve.strName + ":");
                    stuCurve.list_stuPulse.ForEach(stu => Console.Write(" {0}+{1}", stu.nDelay, stu.nWidth));
                    Console.WriteLine();
                }
            }
        }
        else if (stuRes.eRead == eReadG.Parm)
        {
            Console.WriteLine("  parameters: " + string.Join(", ", stuRes.list_strParm));
        }
    }
}

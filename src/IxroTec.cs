/*
 * Builds single-letter device commands, sends text over a serial port or a TCP link, and turns
 * pulse curves into tables of time and mask rows and back. The command methods return a string
 * built by Class_MultChDigital, and SendData is the method here that writes text to a transport.
 * SendData picks the transport from the bopenPort and bconnectTCP flags, which are set by
 * openSerialPort/closeSerialPort and connectTCPIP/UnconnectTCP, so a port must be opened or
 * connected first. Most command builders and SendData clear cls_myJudgeString.strRecv first, so a
 * reply is not mixed with earlier received text. The table form matches what ReadExcel reads back,
 * and getReadCurve turns curves read back from the device into slot-relative delays and a
 * frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SNDevice_DLL_Space;
using DebugConsole;
using SerialPort_Dll_ns;
using DigitalMulCh_Dll;
using BXExcelDll_space;

using TCPIP_Class;
using BX_SetIPParm_Dll_space;
using BX_LIB_Spac;
using BX_TCPIP_Space;
using BX_Export2Excel_ns;

using BX_struct_space;

namespace LorreVex
{
    public class IxroTec
    {
        #region SerialPort

        public void UpdateSerialPort(ref List<string> list)
        {
            SerialPortUtils.UpdateSerialPort(ref list);
        }
        /// <summary>
        /// 打开COM口，并传入波特率，数据位，校验位, 停止位
        /// </summary>
        /// <param name="name"></param>
        /// <param name="bauValue"></param>
        /// <param name="stopBit"></param>
        /// <param name="checkBit"></param>
        /// <param name="dataBit"></param>
        /// <returns></returns>
        public bool openSerialPort(string name, string bauValue, string stopBit, string checkBit, string dataBit)
        {
            // Converts the text settings into SerialPortSource.BauValue, DataBit, CheckBit and
            // StopBit, which the init call below reads. Its result is never checked, so a failed
            // conversion does not stop the open attempt.
            SerialPortSource.TransferData(ref bauValue, ref stopBit, ref checkBit, ref dataBit);

            // An empty or null name skips the open attempt. The method returns the current flag,
            // so a skipped or failed attempt returns whatever bopenPort already held, which is
            // true if a port was opened before.
            if (name != null && name != "")
            {
                //初始化串口并传入波特率、数据位、检验位、停止位
                if (SerialPortUtils.InitalSerialPort(name, SerialPortSource.BauValue, SerialPortSource.DataBit,
                    SerialPortSource.CheckBit, SerialPortSource.StopBit))
                {
                    // bopenPort makes SendData prefer the serial port over TCP.
                    bopenPort = true;
                }
            }
            return bopenPort;
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <returns></returns>
        public bool closeSerialPort()
        {
            Boolean bRes = SerialPortUtils.CloseSerialPort();
            // The flag is cleared only when the close succeeds, so after a failed close SendData
            // still writes to the serial port.
            if (bRes)
            {
                bopenPort = false;
            }
            return bRes;
        }

        #endregion

        #region TCPIP
        public bool connectTCPIP(string strIP, int nport)
        {
            // The port number is passed to the TCP object as text. The flag records the result and
            // is consulted by SendData only when no serial port is open.
            bconnectTCP = tcpIP.connectTCP(strIP, nport.ToString());
            return bconnectTCP;
        }

        public bool UnconnectTCP()
        {
            // Always returns true, and the flag is cleared even if the disconnect did nothing.
            tcpIP.UnConnect();
            bconnectTCP = false;
            return true;
        }

        public void setIPParm()
        {
            BX_SetIPParm_Dll dll_SetIPParm = new BX_SetIPParm_Dll();
            dll_SetIPParm.setIPParm();
        }

        public int getRealIP(string strIPIn)
        {
            // This overload throws the resolved address away and returns only the integer result
            // of the DLL call. Use the ref overload to get the address.
            string strRealIP = "";
            BX_SetIPParm_Dll dll_SetIPParm = new BX_SetIPParm_Dll();
            return dll_SetIPParm.getRealIP(strIPIn, ref strRealIP);
        }

        public int getRealIP(string strIPIn, ref string strResultIn)
        {
            BX_SetIPParm_Dll dll_SetIPParm = new BX_SetIPParm_Dll();
            return dll_SetIPParm.getRealIP(strIPIn, ref strResultIn);
        }

        public void LogON(bool bLogIn)
        {
            tcpIP.SetLogON(bLogIn);
        }

#endregion

        /// <summary>
        /// Parses a 32-bit hex string and scales it by 360/20000. For example "00004E20" (20000)
        /// gives 360.0 and "FFFFFFFF" (-1) gives -0.018.
        /// </summary>
        private double getIntFromHex4(string strHexIn)
        {
            int nCount = 0;
            // Masks the top bit. Formatting the negative masked int as hex yields "80000000"
            // exactly when the top bit is set.
            string strSignBit = (Convert.ToInt32(strHexIn, 16) & Convert.ToInt32("80000000", 16)).ToString("X2");
            if (strSignBit == "80000000")
            {
                nCount = HexStringToNegative(strHexIn);
            }
            else
            {
                nCount = Convert.ToInt32(strHexIn, 16);
            }
            return nCount * 360.0 / 20000.0;
        }

        /// <summary>
        /// Same parsing as getIntFromHex4 but divides by 1000, so "000003E8" (1000) gives 1.0.
        /// </summary>
        private double getIntFromHex(string strHexIn)
        {
            int nCount = 0;
            string strSignBit = (Convert.ToInt32(strHexIn, 16) & Convert.ToInt32("80000000", 16)).ToString("X2");
            if (strSignBit == "80000000")
            {
                nCount = HexStringToNegative(strHexIn);
            }
            else
            {
                nCount = Convert.ToInt32(strHexIn, 16);
            }

            return nCount / 1000.0;
        }

        /// <summary>
        /// Convert.ToInt32 with base 16 already reads an 8-digit value with the top bit set as a
        /// negative two's-complement number, for example "FFFFFFFF" gives -1.
        /// </summary>
        private int HexStringToNegative(string strNumber)
        {
            return Convert.ToInt32(strNumber, 16);
        }

        //发送数据
        public void SendData(string Data)
        {
            // The receive buffer is cleared before each send so that the reply to this command is
            // judged on its own.
            cls_myJudgeString.strRecv = "";
            // If both flags are set the serial port wins. If neither is set, nothing is sent and
            // no error is raised.
            if (bopenPort)
            {
                SerialPortUtils.SendData(Data);
            }
            else if (bconnectTCP)
            {
                 tcpIP.sendData(Data);
            }
            
        }

        //注册回调函数
        public void RegistEvent1(ref delegateRecvInfo1 recv1)
        {
            // The same delegate is given to both transports, so received data reaches one handler
            // whichever link is active.
            SerialPortUtils.delegateRecvInfo1 = recv1;
            tcpIP.delegateRecvInfo1 = recv1;
        }

        private void SetCmd(string CmdIn)
        {
            // Only clears the receive buffer. CmdIn is not read.
            cls_myJudgeString.strRecv = "";
        }

        //多通道多电平
        private string MultChParm(string strTrigChanl, List<string> listD, List<string> listMaskD)
        {
            // strCmds row 0 picks the command letter, and the column is nVersion, so with nVersion
            // 0 this is "M".
            string cmd = "c0";
            string strCmd = strCmds[0, nVersion];
            SetCmd(strCmd);
            return cls_multChDigital.MultChParm(cmd, strCmd, strTrigChanl, listD, listMaskD);
        }
        //联动模式
        private String LianDongMode_LEDParm(string strTrigChanl, List<string> listD, List<string> listMaskD)
        {
            string cmd = "c0";
            // Row 1 of strCmds, "L" for nVersion 0. This path does not clear the receive buffer
            // first.
            string strCmd = strCmds[1, nVersion];
            return cls_multChDigital.MultChParm(cmd, strCmd, strTrigChanl, listD, listMaskD);
        }
        //联动模式
        internal String LianDongMode_cameraParm(string strTrigChanl, List<string> listD, List<string> listMaskD)
        {
            string cmd = "c0";
            string strCmd = strCmds[2, nVersion];
            return cls_multChDigital.MultChParm(cmd, strCmd, strTrigChanl, listD, listMaskD);
        }
        //联动模式切换
        internal String LianDong_MultChChange(eRunMode eRunModeIn)
        {
            string cmd = "c0";
            // Row 3 of strCmds, "E" for nVersion 0.
            string strCmd = strCmds[3, nVersion];
            SetCmd(strCmd);
            return cls_multChDigital.LianDong_MultChChange(cmd, strCmd, eRunModeIn);
        }

        internal String setAutoFeedBackEnable(bool bEnable)
        {
            string cmd = "c0";
            // Row 11 of strCmds, "K" for nVersion 0.
            string strCmd = strCmds[11, nVersion];
            SetCmd(strCmd);
            return cls_multChDigital.setAutoFeedBackEnable(cmd, strCmd, bEnable);
        }

        private void ReadExcel(List<List<string>> listlist_readRes, ref string Trig,
            ref  List<string> listD, ref List<string> listMaskD,
           ref List<string> listT, ref List<string> listMaskT)
        {
            // Parses an in-memory table with the same layout that getCurve builds, and fills the
            // trigger channel plus the value and mask lists for the D and T rows.
            cls_excelCal.GetReadRes(listlist_readRes, ref Trig, ref listD, ref listMaskD, ref listT, ref listMaskT);

        }

        //读表格（直接读表格表格写的模式）
        private void ReadExcel(string fileName, ref string Trig,
            ref  List<string> listD, ref List<string> listMaskD,
           ref List<string> listT, ref List<string> listMaskT)
        {
          // readExcel leaves the rows in Export2excel.listlist_readRes, which is shared state and
          // is overwritten by every later file read.
          Export2excel.readExcel(fileName);
            cls_excelCal.GetReadRes(Export2excel.listlist_readRes, ref Trig, ref listD, ref listMaskD, ref listT, ref listMaskT);

        }

        //读表格（新的模式）
        public void ReadExcel(string fileName, ref List<_stuPulseCurve> list_stuCurveIn, ref eDeviceType eDevicetypeIn, ref eRunMode eRunModeIn)
        {
            Export2excel.readExcel(fileName);
            // 35 rows is the layout getCurve writes: 1 header row, 2 rows for the trigger curve
            // and 2 rows each for 8 L curves and 8 T curves (1 + 2 + 32). If there are fewer rows,
            // none of the ref arguments are changed.
            if (Export2excel.listlist_readRes.Count < 35) //读取的内容不足够。不正常
            {
                return;
            }
            string strTrigChanl = "";
            List<string> listD = new List<string>();
            List<string> listMaskD = new List<string>();
            List<string> listT = new List<string>();
            List<string> listMaskT = new List<string>();

            cls_excelCal.GetReadRes(Export2excel.listlist_readRes, ref strTrigChanl, ref listD, ref listMaskD, ref listT, ref listMaskT);
            eRunModeIn = cls_excelCal.eChWorkMode_Read;
            // An exact double comparison. Only a table whose time coefficient reads as exactly 0.1
            // (the header that getCurve writes for Device_A) maps to Device_A. Any other value,
            // including 0.5, maps to Device_B.
            if (cls_excelCal.dTimeCoeff_Read == 0.1)
            {
                eDevicetypeIn = eDeviceType.Device_A;
            }
            else
            {
                eDevicetypeIn = eDeviceType.Device_B;
            }
            // Rows come in pairs after the header row: a value row followed by its mask row.
            // Only the value rows, at odd indexes, are read.
            for (int i = 1; i < Export2excel.listlist_readRes.Count; i += 2)
            {
                _stuPulseCurve stuCurve = new _stuPulseCurve(0);
                stuCurve.strName = Export2excel.listlist_readRes[i][0];
                // Cells after the name come in start/end pairs, as get1Curve writes them. For
                // example the cells "100","150" give nDelay 100 and nWidth 50.
                for (int j = 1; j < Export2excel.listlist_readRes[i].Count; j+=2)
                {
                    _stuPulse stuPulse= new _stuPulse();
                    int nStartRead=0;
                    int nEndRead = 0; 
                    // Blank or non-numeric cells fail TryParse and are skipped, so the placeholder
                    // curve written by get1Curve reads back with no pulses.
                    if(Int32.TryParse(Export2excel.listlist_readRes[i][j],out nStartRead)&&Int32.TryParse(Export2excel.listlist_readRes[i][j+1], out nEndRead))
                    {
                        stuPulse.nDelay= nStartRead;
                        stuPulse.nWidth = nEndRead-stuPulse.nDelay;
                        stuCurve.list_stuPulse.Add(stuPulse);
                    }
                }
                // Any exception ends the loop and is passed on to the caller; list_stuCurveIn
                // keeps whatever curves were added before it.
                list_stuCurveIn.Add(stuCurve);
            }
        }

        private void readTXT(string fileName, ref string Trig,
            ref  List<string> listD, ref List<string> listMaskD,
           ref List<string> listT, ref List<string> listMaskT)
        {
            cls_TxtCal.ReadTXT(fileName, ref Trig, ref listD, ref listMaskD, ref listT, ref listMaskT);
        }

        /// <summary>
        /// Same flow as the public MultChParm, except that the table header carries the coefficient
        /// for the given device. Only the D value and mask lists are passed on. The T lists are
        /// discarded.
        /// </summary>
        private string MultChParm(List<_stuPulseCurve> list_stuCurve, eDeviceType eDevice)
        {
            List<List<string>> listlist_Table = getCurve(list_stuCurve, eDevice);
            List<string> listD = new List<string>();
            List<string> listMaskD = new List<string>();
            List<string> listT = new List<string>();
            List<string> listMaskT = new List<string>();
            string strTrigChanl = "";
            ReadExcel(listlist_Table, ref strTrigChanl, ref listD, ref listMaskD, ref listT, ref listMaskT);
            return MultChParm(strTrigChanl, listD, listMaskD);
          
        }
        /// <summary>
        /// Builds the table that ReadExcel expects: a "Group" header row with "0.1" for Device_A or
        /// "0.5" for Device_B, and only "Group" for any other device. After it come the trigger
        /// curve rows, then for each of 8 channels an L pair followed by a T pair.
        /// </summary>
        private List<List<string>> getCurve(List<_stuPulseCurve> list_stuCurveIn, eDeviceType eDevice)
        {
            List<List<string>> listlist_Res = new List<List<string>>();
            List<string> listHeader = new List<string>();
            listHeader.Add("Group");
            if (eDevice == eDeviceType.Device_A)
            {
                listHeader.Add("0.1");
            }
            else if (eDevice == eDeviceType.Device_B)
            {
                 listHeader.Add("0.5");
            }           
            listlist_Res.Add(listHeader);
            bool bFindTrig = false;
            for (int i = 0; i < 8; i++)
            {
                // Each of the 8 trigger names adds the first curve with that name, so the table
                // holds one trigger pair per distinct trigger name present. When several curves
                // share a name, the later ones are ignored.
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnameTrig[i])
                    {
                        bFindTrig = true;
                        listlist_Res.AddRange(get1Curve(list_stuCurveIn[j]));
                        break;
                    }                    
                }
            }
            // With no trigger curve, a blank curve named strnameTrig[0] keeps the row count that
            // ReadExcel checks.
            if (!bFindTrig)
            {
                _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                stuEmptyCurve.strName = class_CurveName.strnameTrig[0];
                listlist_Res.AddRange(get1Curve(stuEmptyCurve));
            }
            for (int i = 0; i < 8; i++)
            {
                bool bFindL = false;
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnamesL[i])
                    {
                        bFindL = true;
                        listlist_Res.AddRange(get1Curve(list_stuCurveIn[j]));
                        break;
                    }                    
                }
                // A missing L or T curve is replaced by a blank pair under its expected name, so
                // every channel keeps its fixed position in the table.
                if(!bFindL)
                {
                    _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                    stuEmptyCurve.strName = class_CurveName.strnamesL[i];
                    listlist_Res.AddRange(get1Curve( stuEmptyCurve));
                }

                bool bFindT = false;
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnamesT[i])
                    {
                        bFindT = true;
                        listlist_Res.AddRange(get1Curve(list_stuCurveIn[j]));
                        break;
                    }
                }
                if (!bFindT)
                {
                    _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                    stuEmptyCurve.strName = class_CurveName.strnamesT[i];
                    listlist_Res.AddRange(get1Curve(stuEmptyCurve));
                }
            }


            return listlist_Res;
        }

        /// <summary>
        /// Same table layout and name matching as getCurve with a device, but rows come from
        /// get1Curve2, so each start cell carries extra display fields.
        /// </summary>
        private List<List<string>> getCurve2(List<_stuPulseCurve> list_stuCurveIn, eDeviceType eDevice)
        {
            List<List<string>> listlist_Res = new List<List<string>>();
            List<string> listHeader = new List<string>();
            listHeader.Add("Group");
            if (eDevice == eDeviceType.Device_A)
            {
                listHeader.Add("0.1");
            }
            else if (eDevice == eDeviceType.Device_B)
            {
                listHeader.Add("0.5");
            }
            listlist_Res.Add(listHeader);
            bool bFindTrig = false;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnameTrig[i])
                    {
                        bFindTrig = true;
                        listlist_Res.AddRange(get1Curve2(list_stuCurveIn[j]));
                        break;
                    }
                }
            }
            if (!bFindTrig)
            {
                _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                stuEmptyCurve.strName = class_CurveName.strnameTrig[0];
                listlist_Res.AddRange(get1Curve2(stuEmptyCurve));
            }
            for (int i = 0; i < 8; i++)
            {
                bool bFindL = false;
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnamesL[i])
                    {
                        bFindL = true;
                        listlist_Res.AddRange(get1Curve2(list_stuCurveIn[j]));
                        break;
                    }
                }
                if (!bFindL)
                {
                    _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                    stuEmptyCurve.strName = class_CurveName.strnamesL[i];
                    listlist_Res.AddRange(get1Curve2(stuEmptyCurve));
                }

                bool bFindT = false;
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnamesT[i])
                    {
                        bFindT = true;
                        listlist_Res.AddRange(get1Curve2(list_stuCurveIn[j]));
                        break;
                    }
                }
                if (!bFindT)
                {
                    _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                    stuEmptyCurve.strName = class_CurveName.strnamesT[i];
                    listlist_Res.AddRange(get1Curve2(stuEmptyCurve));
                }
            }


            return listlist_Res;
        }

        /// <summary>
        /// Returns two rows for one curve: the times row holds the name and then, per pulse, its
        /// delay and its delay + width. The mask row holds the name and then "1G0","0G0" per pulse.
        /// For example a pulse with delay 100 and width 50 gives [name,"100","150"] and
        /// [name,"1G0","0G0"].
        /// </summary>
        private List<List<string>> get1Curve(_stuPulseCurve _stuCurve)
        {
            List<List<string>> listlist_Res = new List<List<string>>();
            List<string> listTimes = new List<string>();
            List<string> listMasks = new List<string>();

            listTimes.Add(_stuCurve.strName);
            listMasks.Add(_stuCurve.strName);
            // A curve with no pulses still gets two blank cells in each row, so every row has at
            // least three cells.
            if (_stuCurve.list_stuPulse.Count == 0)
            {
                listTimes.Add("");
                listTimes.Add("");
                listMasks.Add("");
                listMasks.Add("");

            }
            for (int i = 0; i < _stuCurve.list_stuPulse.Count; i++)
            {                
                listTimes.Add(_stuCurve.list_stuPulse[i].nDelay.ToString());
                listTimes.Add((_stuCurve.list_stuPulse[i].nDelay + _stuCurve.list_stuPulse[i].nWidth).ToString());
                    
                listMasks.Add("1G0");
                listMasks.Add("0G0");
            }

            listlist_Res.Add(listTimes);
            listlist_Res.Add(listMasks);
            return listlist_Res;
        }

        /// <summary>
        /// Same rows as get1Curve, but the start cell packs delay, group, display delay and display
        /// width separated by '#'. The end cell is still the raw delay + width.
        /// </summary>
        private List<List<string>> get1Curve2(_stuPulseCurve _stuCurve)
        {
            List<List<string>> listlist_Res = new List<List<string>>();
            List<string> listTimes = new List<string>();
            List<string> listMasks = new List<string>();

            listTimes.Add(_stuCurve.strName);
            listMasks.Add(_stuCurve.strName);
            if (_stuCurve.list_stuPulse.Count == 0)
            {
                listTimes.Add("");
                listTimes.Add("");
                listMasks.Add("");
                listMasks.Add("");

            }
            for (int i = 0; i < _stuCurve.list_stuPulse.Count; i++)
            {
                //1#0#0#1000#7001
                string strDelay = string.Format("{0}#{1}#{2}#{3}",
                    _stuCurve.list_stuPulse[i].nDelay,
                    _stuCurve.list_stuPulse[i].nGroup,
                    _stuCurve.list_stuPulse[i].nDelay_show,
                    _stuCurve.list_stuPulse[i].nWidth_show);
                    listTimes.Add(strDelay);
                listTimes.Add((_stuCurve.list_stuPulse[i].nDelay + _stuCurve.list_stuPulse[i].nWidth).ToString());

                listMasks.Add("1G0");
                listMasks.Add("0G0");
            }

            listlist_Res.Add(listTimes);
            listlist_Res.Add(listMasks);
            return listlist_Res;
        }

        //设置电流大小
        public void SetCoeff(double dCoeffIn)
        {
            // The value is kept here for SetLED3 and also copied into cls_myJudgeString.
            dCoeff = dCoeffIn;
            cls_myJudgeString.dCoeff = dCoeff;
        }

        /// <summary>
        /// Scales nCurrentMax by dCoeff, applies a linear mapping and multiplies by 1000
        /// (4096/4.096). For example 0.5 after scaling gives about 1.035, then 1035. No clamping is
        /// done here, unlike SetLEDTest.
        /// </summary>
        public string SetLED3(_stuGenerSoftCh stuGeneSoftIn)
        {
            double dTemp = (0.7674418604651163 - stuGeneSoftIn.nCurrentMax * dCoeff) / 0.25839793281653745;
            stuGeneSoftIn.nAONMax = getIntFromDouble(dTemp / 4.096 * 4096);
            stuGeneSoftIn.nFLAMax = stuGeneSoftIn.nAONMax;
            string cmd = "c0";
            string strCmd = "A";
            SetCmd(strCmd);
            return cls_multChDigital.SetLED(cmd, strCmd, stuGeneSoftIn);
        }

        public string SetLEDTest(_stuGenerSoftCh stuGeneSoftIn)
        {
            // For example nCurrentMax 0.5 gives (500 - 61.964) / 4.4285 ≈ 98.91, which rounds to
            // 99. Results are clamped to 0..4095 before rounding.
            double dTemp = (stuGeneSoftIn.nCurrentMax * 1000 - 61.964) / 4.4285;//中间值
            if (dTemp>4095)
            {
                dTemp = 4095;
            }
            if (dTemp < 0)
            {
                dTemp = 0;
            }
            stuGeneSoftIn.nAONMax = getIntFromDouble(dTemp);
            stuGeneSoftIn.nFLAMax = stuGeneSoftIn.nAONMax;
            string cmd = "c0";
            string strCmd = "A";
            SetCmd(strCmd);
            return cls_multChDigital.SetLED(cmd, strCmd, stuGeneSoftIn);
        }

        /// <summary>
        /// Rounds half up for non-negative input: 2.5 gives 3 and 2.49 gives 2. The cast truncates
        /// toward zero, so negative input is never rounded down, and -2.7 gives -2.
        /// </summary>
        private int getIntFromDouble(double dIn)
        {
            int nRes;
            int nTrunc = (int)dIn;
            if (dIn - nTrunc >= 0.5)
            {
                nRes = nTrunc + 1;
            }
            else
            {
                nRes = nTrunc;
            }
            return nRes;
        }

        /// <summary>
        /// Sends the struct as given, with no current conversion.
        /// </summary>
        public string SetLED2(_stuGenerSoftCh stuGeneSoftIn)
        {
            string cmd = "c0";
            string strCmd = "A";
            SetCmd(strCmd);
            return cls_multChDigital.SetLED(cmd, strCmd, stuGeneSoftIn);
        }




        public string SetLED(_stuGenerSoftCh stuGeneSoftIn)
        {
            // The displayed current is converted to the device value according to the channel's
            // mode. The (int) casts then truncate it, so 12.9 becomes 12.
            double dLedCurrent = cls_multChDigital.GetRealFromShow(stuGeneSoftIn.eMode, stuGeneSoftIn.nCurrentMax);
            _stuGenerSoftCh stuGeneSoftIn2 = stuGeneSoftIn.MyCopyTo();
            stuGeneSoftIn2.nAONMax = (int)dLedCurrent;
            stuGeneSoftIn2.nFLAMax = (int)dLedCurrent;

            // The single brightness value is applied to both the AON and FLA fields. Both these
            // and the max values are set on stuGeneSoftIn2, which is what is sent.
            stuGeneSoftIn2.nBrightAON = stuGeneSoftIn.nBright;
            stuGeneSoftIn2.nBrightFLA = stuGeneSoftIn.nBright;
            string cmd = "c0";
            string strCmd = "A";
            SetCmd(strCmd);
            return cls_multChDigital.SetLED(cmd, strCmd, stuGeneSoftIn2);
        }

        public string ReadLED(int nCh)
        {
            string cmd = "c0";
            string strCmd = "B";
            SetCmd(strCmd);
            return cls_multChDigital.ReadLED(cmd, strCmd, nCh);
        }

        //读触发通道
        public string ReadChange(int nTrigCh)
        {
            string cmd = "c0";
            string strCmd = "D";
            SetCmd(strCmd);
            // Uses the same builder as ReadLED, with the letter "D" and the trigger channel in
            // place of the LED channel.
            return cls_multChDigital.ReadLED(cmd, strCmd, nTrigCh);
        }

        public string AutoFeedBack(bool bAuto)
        {
            string cmd = "c0";
            // Uses the literal "O" rather than an strCmds row, unlike setAutoFeedBackEnable.
            string strCmd = "O";
            SetCmd(strCmd);
            return cls_multChDigital.AutoFeedBack(cmd, strCmd, bAuto);
        }

        public string SaveFlash()
        {
            string cmd = "c0";
            // Row 9 of strCmds, "F" for nVersion 0.
            string strCmd = strCmds[9, nVersion];
            SetCmd(strCmd);
            return cls_multChDigital.SaveParmInFlash(cmd, strCmd);
        }

        //多通道多电平
        public string  MultChParm(List<_stuPulseCurve> list_stuCurve)
        {
            
            // This overload always writes "0.5" as the time coefficient in the header, whatever
            // device is attached.
            List<List<string>> listlist_Table= getCurve(list_stuCurve);
            List<string> listD = new List<string>();
            List<string> listMaskD = new List<string>();
            List<string> listT = new List<string>();
            List<string> listMaskT = new List<string>();
            string strTrigChanl = "";
            ReadExcel(listlist_Table, ref strTrigChanl, ref listD, ref listMaskD, ref listT, ref listMaskT);
            return MultChParm(strTrigChanl, listD, listMaskD);
        }

        /// <summary>
        /// Same layout and matching rules as the two-argument getCurve, with the header fixed to
        /// "Group","0.5".
        /// </summary>
        internal List<List<string>> getCurve(List<_stuPulseCurve> list_stuCurveIn)
        {
            List<List<string>> listlist_Res = new List<List<string>>();
            List<string> listHeader = new List<string>();
            listHeader.Add("Group");

            listHeader.Add("0.5");
            
            listlist_Res.Add(listHeader);
            bool bFindTrig = false;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnameTrig[i])
                    {
                        bFindTrig = true;
                        listlist_Res.AddRange(get1Curve(list_stuCurveIn[j]));
                        break;
                    }
                }
            }
            if (!bFindTrig)
            {
                _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                stuEmptyCurve.strName = class_CurveName.strnameTrig[0];
                listlist_Res.AddRange(get1Curve(stuEmptyCurve));
            }
            for (int i = 0; i < 8; i++)
            {
                bool bFindL = false;
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnamesL[i])
                    {
                        bFindL = true;
                        listlist_Res.AddRange(get1Curve(list_stuCurveIn[j]));
                        break;
                    }
                }
                if (!bFindL)
                {
                    _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                    stuEmptyCurve.strName = class_CurveName.strnamesL[i];
                    listlist_Res.AddRange(get1Curve(stuEmptyCurve));
                }

                bool bFindT = false;
                for (int j = 0; j < list_stuCurveIn.Count; j++)
                {
                    if (list_stuCurveIn[j].strName == class_CurveName.strnamesT[i])
                    {
                        bFindT = true;
                        listlist_Res.AddRange(get1Curve(list_stuCurveIn[j]));
                        break;
                    }
                }
                if (!bFindT)
                {
                    _stuPulseCurve stuEmptyCurve = new _stuPulseCurve(0);
                    stuEmptyCurve.strName = class_CurveName.strnamesT[i];
                    listlist_Res.AddRange(get1Curve(stuEmptyCurve));
                }
            }


            return listlist_Res;
        }

        public bool getreadstatus(ref string strrecvDataIn, ref _stuReturnRes2 stuResultResIn)
        {
            // Passes the received text to cls_myJudgeString, which parses it into the result
            // struct and reports success.
            return cls_myJudgeString.RecvReadstatus(ref strrecvDataIn, ref stuResultResIn);
        }

        public string SoftwareTrigger()
        {
            string cmd = "c0";
            string strCmd = "S";
            SetCmd(strCmd);
            // Reuses the SaveParmInFlash builder with the letter "S".
            return cls_multChDigital.SaveParmInFlash(cmd, strCmd);
        }

        public double GetCurrent(int nBrightIn, RangeValue rvCurrent)
        {
            // Throws if inc2 is not an integer string.
            int nCoeff = Int32.Parse(rvCurrent.inc2);
            // Every operand is an int, so the division by 100 truncates toward zero. For example,
            // nCoeff 10 and bright 250 give (2500 - 1000) / 100 = 15, then 15 * 51 + 30 = 795, and
            // 0.795 rounds to 0.8.
            double dCurrent =  (nCoeff * nBrightIn - 1000) / 100 * 51 + 30;
            // Results under 30 become 0. For example bright 100 with nCoeff 10 gives exactly 30,
            // which is kept and rounds to 0.0, while bright 50 gives -225 and so 0.
            if (dCurrent < 30)
            {
                dCurrent = 0;
            }
            return Math.Round(dCurrent / 1000, 1);
        }

        public List<RangeValue> GetRangeValues(eTriggerMode eTrigMode)
        {
            return cls_multChDigital.GetRangeValues(eTrigMode);
        }
        public string getDeviceVersion()
        {
            // Returns the query command text from the SN device helper, which is then sent through
            // SendData.
            return dll_SNDevice.getDeviceVersion();
        }

        public Boolean getDeviceVersion(string strrecvData, ref string strDeviceVersion)
        {
            _stuReturnRes stuRes = new _stuReturnRes(0);
            // Parses a reply. The result is true only when the reply kind is DeviceVersion, and
            // then the first content item is cast to string.
            dll_SNDevice.getRecvInfo(ref strrecvData, ref stuRes);
            if (stuRes.eRead == eRead_DeviceSN.DeviceVersion)
            {
                strDeviceVersion = (string)stuRes.list_oContent[0];
                return true;
            }
            return false;
        }

        public string SetParm(List<string> list_ParmIn)
        {
            string cmd = "c0";
            string strCmd = "T";
            SetCmd(strCmd);
            return cls_multChDigital.SetParm(cmd, strCmd, list_ParmIn);
        }

        public string ReadParm()
        {
            string cmd = "c0";
            string strCmd = "N";
            SetCmd(strCmd);
            // Reuses the SaveParmInFlash builder with the letter "N".
            return cls_multChDigital.SaveParmInFlash(cmd, strCmd);
        }


        /// <summary>
        /// Finds the trigger channel, collects the distinct delays of all "TG" curves as slot start
        /// times, requires evenly spaced slots within a tolerance of 3, and rewrites every Light/TG
        /// pulse as a delay relative to its slot plus a slot index. It returns false on uneven
        /// spacing, on a missing period or on any exception.
        /// </summary>
        public bool getReadCurve(ref  List<_stuPulseCurve> list_stuPulseCurveReadIn, ref int nChangeChCurrent, ref double dInSourceFreIn, ref int nTrigChIn)
        {
            try
            {
                for (int i = 0; i < list_stuPulseCurveReadIn.Count; i++)
                {
                    if (list_stuPulseCurveReadIn[i].strName.IndexOf("Trig") != -1)
                    {
                        // The text after "Trig" must be an integer. Otherwise the exception is
                        // caught and the method returns false.
                        nTrigChIn = Int32.Parse(list_stuPulseCurveReadIn[i].strName.Substring("Trig".Length));
                        break;
                    }
                }
                int nPeriod = -1;

                List<int> listDelay = new List<int>();
                for (int i = 0; i < list_stuPulseCurveReadIn.Count; i++)
                {
                    if (list_stuPulseCurveReadIn[i].strName.IndexOf("TG") != -1)
                    {
                        // The first TG curve with pulses supplies nPeriod, which is the width of
                        // its last pulse. A TG curve without pulses leaves listDelay empty, so the
                        // next one is treated as the first.
                        if (listDelay.Count == 0)
                        {
                            for (int j = 0; j < list_stuPulseCurveReadIn[i].list_stuPulse.Count; j++)
                            {
                                listDelay.Add(list_stuPulseCurveReadIn[i].list_stuPulse[j].nDelay);
                                nPeriod = list_stuPulseCurveReadIn[i].list_stuPulse[j].nWidth;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < list_stuPulseCurveReadIn[i].list_stuPulse.Count; j++)
                            {
                                if (listDelay.IndexOf(list_stuPulseCurveReadIn[i].list_stuPulse[j].nDelay) == -1)
                                {
                                    listDelay.Add(list_stuPulseCurveReadIn[i].list_stuPulse[j].nDelay);
                                }
                            }
                        }
                    }
                }
                // With one distinct delay or none, there is only one slot, and the frequency comes
                // from twice the period. For example width 500 gives GetFreq(1000, 1) = 1000.
                // nChangeChCurrent is set to 1 even when this returns false.
                if (listDelay.Count <= 1)
                {
                    nChangeChCurrent = 1;
                    if (nPeriod == -1)
                    {
                        return false;
                    }
                    dInSourceFreIn = GetFreq(nPeriod * 2, nChangeChCurrent);
                    return true;
                }

                listDelay.Sort();
                List<int> listGap = new List<int>();
                for (int i = 0; i < listDelay.Count - 1; i++)
                {
                    listGap.Add(listDelay[i + 1] - listDelay[i]);
                }
                int nMin = listGap.Min();
                int nMax = listGap.Max();
                // Gaps may differ by at most 3. For example delays 0,1000,2000,3000 give gaps of
                // 1000, a count of 4 and a frequency of 1,000,000 / 4000 = 250.
                if (Math.Abs(nMin - nMax) > 3)
                {
                    return false;
                }

                nChangeChCurrent = listDelay.Count();
                dInSourceFreIn = GetFreq(nMin, nChangeChCurrent);

                if (listDelay.Count() >= 2)
                {
                    int nGap = listDelay[1] - listDelay[0];

                    // A closing boundary one gap after the last slot start is added, so the last
                    // slot has an end for the range test below. In the example above it is 4000.
                    listDelay.Add(listDelay[listDelay.Count - 1] + nGap);
                }


                //读完后，将延时时间进行处理。得到每个通道设置的位置及延时时间
                for (int i = 0; i < list_stuPulseCurveReadIn.Count; i++)
                {
                    if (list_stuPulseCurveReadIn[i].strName.IndexOf("Light") != -1||list_stuPulseCurveReadIn[i].strName.IndexOf("TG") != -1)
                    {
                        for (int j = 0; j < list_stuPulseCurveReadIn[i].list_stuPulse.Count; j++)
                        {
                            _stuPulse stuPulse = list_stuPulseCurveReadIn[i].list_stuPulse[j].MyCopyTo();
                            for (int k = 0; k < listDelay.Count()-1; k++)
                            {
                                // A pulse belongs to the first slot whose start, less 3, lies
                                // before its delay and whose next start comes after its end. For
                                // example delay 1010 and width 200 fall in slot 1 and become delay
                                // 10, group 1. Pulses that fit no slot are written back unchanged.
                                if (stuPulse.nDelay > listDelay[k]-3 && stuPulse.nDelay+stuPulse.nWidth < listDelay[k+1])
                                {
                                    // Delays up to 3 before the slot start would go negative, so
                                    // they are set to 0.
                                    stuPulse.nDelay = stuPulse.nDelay- listDelay[k]>0?stuPulse.nDelay - listDelay[k]:0;
                                    stuPulse.nGroup = k;
                                    break;
                                }                                
                            }
                            list_stuPulseCurveReadIn[i].list_stuPulse[j] = stuPulse.MyCopyTo();
                        }
                    }
                }
          

            }
            catch(Exception)
            {
                return false;
            }          
            return true;
        }

        /// <summary>
        /// Returns 1,000,000 divided by period times count, rounded half up, for example 250 and 4
        /// give 1000. A zero product returns 1000 instead of dividing by zero.
        /// </summary>
        private int GetFreq(int nPeriodIn, int nChangeChCurrentIn)
        {
            if(nPeriodIn*nChangeChCurrentIn == 0)
            {
                return 1000;
            }
            return getIntFromDouble(1000000.0 / (nPeriodIn * nChangeChCurrentIn));
        }

        /// <summary>
        /// Set only by openSerialPort and closeSerialPort. While true, SendData uses the serial
        /// port even if TCP is connected.
        /// </summary>
        bool bopenPort = false;
        bool bconnectTCP = false;
        BX_TCPIP tcpIP= new BX_TCPIP();
        Class_MultChDigital cls_multChDigital = new Class_MultChDigital();
        /// <summary>
        /// Holds the receive buffer that SendData and SetCmd clear, and the coefficient copied in
        /// by SetCoeff.
        /// </summary>
        internal Class_MyJudgeString cls_myJudgeString = new Class_MyJudgeString();
        Export2ExcelClass Export2excel = new Export2ExcelClass();
        Class_ExcelCal cls_excelCal = new Class_ExcelCal();
        Class_TXTCal cls_TxtCal = new Class_TXTCal();
        SNDevice_DLL dll_SNDevice = new SNDevice_DLL();
        /// <summary>
        /// Rows are command slots and columns are nVersion values. Methods index the rows directly
        /// (0, 1, 2, 3, 9, 11), so the row order must be kept.
        /// </summary>
        string[,] strCmds = new string[,] {{ "M","H"},
            { "L","R"},
            { "C","U"},
            { "E","Y"},
            { "T","J"},
            { "S","W"},
            { "P","C"},
            { "O","T"},
            { "G","M"},
            { "F","E"},
            { "D","S"},
            { "K","O"},
            { "A","F"},
            { "B","D"},
            {"V","V" }, { "Q","Q"}       };
        /// <summary>
        /// Nothing in this class assigns it, so column 0 of strCmds is what is used.
        /// </summary>
        int nVersion = 0;
        /// <summary>
        /// Multiplies nCurrentMax in SetLED3 and is set through SetCoeff.
        /// </summary>
        double dCoeff = 1;
    }
}

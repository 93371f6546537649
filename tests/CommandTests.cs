/*
 * Checks IxroTec without any link: the frames it builds, how it parses replies, how it reads a
 * timing table from a spreadsheet, and name resolution. Curve and Row build inputs compactly, and
 * WriteSheet writes rows to a temporary .xlsx file for ReadExcel. Each frame is expected exactly,
 * c0 prefix and closing line end included.
 */
using System.Collections.Generic;
using System.IO;
using BX_LIB_Spac;
using BX_struct_space;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace LorreVex.Tests
{
    public class CommandTests
    {
        static _stuPulseCurve Curve(string strName, params int[] nDelayWidths)
        {
            _stuPulseCurve stuCurve = new _stuPulseCurve(0) { strName = strName };
            // The numbers come as delay, width pairs. An odd count makes the last i + 1 index past
            // the end and throw.
            for (int i = 0; i < nDelayWidths.Length; i += 2)
            {
                stuCurve.list_stuPulse.Add(new _stuPulse { nDelay = nDelayWidths[i], nWidth = nDelayWidths[i + 1] });
            }
            return stuCurve;
        }

        [Fact]
        public void MultChParm_PutsEachLightCurvesTimesAndMasksInItsChannelField()
        {
            // Light3 is listed before Light1, yet Light1's fields come first in the expected
            // frame, so fields follow the channel number, not the list order.
            string strFrame = new IxroTec().MultChParm(new List<_stuPulseCurve> { Curve("Light3", 200, 100, 1200, 100), Curve("Light1", 0, 500, 1000, 500) });
            // Each pulse becomes its two edges, delay and delay + width: 1000+500 gives 1000;1500.
            // The mask field alternates 1G0 and 0G0 per edge, and channels without a curve leave
            // empty fields.
            Assert.Equal("c0M1,0;500;1000;1500,1G0;0G0;1G0;0G0,,,200;300;1200;1300,1G0;0G0;1G0;0G0,,,,,,,,,,\r\n", strFrame);
        }

        [Fact]
        public void SetLEDs_ConvertTheCurrentPerModeAndClampIt_SetLED3UsesTheCoefficient()
        {
            IxroTec ixroTec = new IxroTec();
            Assert.Equal("c0A2,1,105,105,80,80\r\n", ixroTec.SetLED(new _stuGenerSoftCh { nCh = 2, eMode = eTriggerMode.FLA, nCurrentMax = 1.0, nBright = 80 }));
            // A current of 30 gives 4095 in both current fields, and a current of 0 gives zeros.
            // With the default mode the mode field is 0, and SetLED copies nBright into both
            // brightness fields.
            Assert.Equal("c0A2,0,4095,4095,0,0\r\n", ixroTec.SetLED(new _stuGenerSoftCh { nCh = 2, nCurrentMax = 30 }));
            Assert.Equal("c0A2,0,0,0,0,0\r\n", ixroTec.SetLED(new _stuGenerSoftCh { nCh = 2, nCurrentMax = 0 }));
            Assert.Equal("c0A2,0,212,212,0,0\r\n", ixroTec.SetLEDTest(new _stuGenerSoftCh { nCh = 2, nCurrentMax = 1.0 }));
            // SetLED2 copies the four raw values into the frame unchanged.
            Assert.Equal("c0A2,0,7,6,5,4\r\n", ixroTec.SetLED2(new _stuGenerSoftCh { nCh = 2, nAONMax = 7, nFLAMax = 6, nBrightAON = 5, nBrightFLA = 4 }));
            Assert.Equal(4.7, ixroTec.GetCurrent(255, ixroTec.GetRangeValues(eTriggerMode.FLA)[1]));
            ixroTec.SetCoeff(0.5);
            // With the coefficient at 0.5, a current of 0.6 gives 1809, and brightness 9 and 8
            // pass through unchanged.
            Assert.Equal("c0A1,0,1809,1809,9,8\r\n", ixroTec.SetLED3(new _stuGenerSoftCh { nCh = 1, nCurrentMax = 0.6, nBrightAON = 9, nBrightFLA = 8 }));
        }

        [Fact]
        public void CommandsWithOneOrNoField_BuildTheirFrames()
        {
            IxroTec ixroTec = new IxroTec();
            Assert.Equal("c0B4\r\n", ixroTec.ReadLED(4));
            Assert.Equal("c0D2\r\n", ixroTec.ReadChange(2));
            Assert.Equal("c0O1\r\n", ixroTec.AutoFeedBack(true));
            Assert.Equal("c0F\r\n", ixroTec.SaveFlash());
            Assert.Equal("c0S\r\n", ixroTec.SoftwareTrigger());
            Assert.Equal("c0T100,7\r\n", ixroTec.SetParm(new List<string> { "100", "7" }));
            Assert.Equal("c0N\r\n", ixroTec.ReadParm());
            Assert.Equal("c0V\r\n", ixroTec.getDeviceVersion());
        }

        [Fact]
        public void Replies_AreParsedOnlyOnceWholeAndAcknowledgementsAreSkipped()
        {
            IxroTec ixroTec = new IxroTec();
            _stuReturnRes2 stuRes = new _stuReturnRes2();
            // The first piece holds an acknowledgement, which is skipped, and only the start of a
            // channel read, so false comes back. The second piece completes the read, and the
            // joined text is parsed, so IxroTec keeps the unfinished part between calls.
            string strPiece = "c0AOK\r\nc0B5,1,10";
            Assert.False(ixroTec.getreadstatus(ref strPiece, ref stuRes));
            strPiece = "35,1000,60,70\r\n";
            Assert.True(ixroTec.getreadstatus(ref strPiece, ref stuRes));
            Assert.Equal(eReadG.LEDParm, stuRes.eRead);
            Assert.Equal(5, stuRes.stuGenerSoftCh.nCh);
            Assert.Equal(eTriggerMode.FLA, stuRes.stuGenerSoftCh.eMode);
            Assert.Equal(0.5, stuRes.stuGenerSoftCh.nCurrentMax, 6);
            Assert.Equal(70, stuRes.stuGenerSoftCh.nBrightFLA);

            strPiece = "c0N100,7\r\n";
            Assert.True(ixroTec.getreadstatus(ref strPiece, ref stuRes));
            Assert.Equal(eReadG.Parm, stuRes.eRead);
            Assert.Equal(new List<string> { "100", "7" }, stuRes.list_strParm);

            string strVersion = "";
            // An acknowledgement is not a version reply. For c0V2.1, the text after c0V is
            // returned.
            Assert.False(ixroTec.getDeviceVersion("c0AOK\r\n", ref strVersion));
            Assert.True(ixroTec.getDeviceVersion("c0V2.1\r\n", ref strVersion));
            Assert.Equal("2.1", strVersion);
        }

        static string WriteSheet(List<List<string>> listRows)
        {
            string strFile = Path.GetTempFileName() + ".xlsx";
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            for (int i = 0; i < listRows.Count; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < listRows[i].Count; j++)
                {
                    double dValue;
                    // Numeric text becomes a numeric cell; any other text, empty text included,
                    // becomes a text cell.
                    if (double.TryParse(listRows[i][j], out dValue))
                    {
                        row.CreateCell(j).SetCellValue(dValue);
                    }
                    else
                    {
                        row.CreateCell(j).SetCellValue(listRows[i][j]);
                    }
                }
            }
            using (FileStream fs = File.Create(strFile))
            {
                workbook.Write(fs);
            }
            return strFile;
        }

        static List<string> Row(params string[] strCells)
        {
            return new List<string>(strCells);
        }

        [Fact]
        public void ReadExcel_ReadsTheCurvesDeviceAndModeThatGetReadCurveLaysOut()
        {
            // Rows: one Group row and two Trig3 rows. Then, for each of the eight lights, a time
            // row and a mask row for both LightN and TGN, 35 rows in all.
            List<List<string>> listRows = new List<List<string>> { Row("Group", "0.1"), Row("Trig3", "", ""), Row("Trig3", "", "") };
            for (int i = 1; i <= 8; i++)
            {
                listRows.Add(i == 1 ? Row("Light1", "1200", "1500") : Row("Light" + i, "", ""));
                listRows.Add(i == 1 ? Row("Light1", "1G0", "0G0") : Row("Light" + i, "", ""));
                listRows.Add(i == 1 ? Row("TG1", "0", "500", "1000", "1500", "2000", "2500") : Row("TG" + i, "", ""));
                listRows.Add(i == 1 ? Row("TG1", "1G0", "0G0", "1G0", "0G0", "1G0", "0G0") : Row("TG" + i, "", ""));
            }
            IxroTec ixroTec = new IxroTec();
            List<_stuPulseCurve> listCurves = new List<_stuPulseCurve>();
            eDeviceType eDevice = eDeviceType.Device_B;
            eRunMode eMode = eRunMode.MultCh;

            // Dropping the last row leaves 34 rows. ReadExcel then returns no curves and leaves
            // eDevice as it was.
            ixroTec.ReadExcel(WriteSheet(listRows.GetRange(0, 34)), ref listCurves, ref eDevice, ref eMode);
            Assert.Empty(listCurves);
            Assert.Equal(eDeviceType.Device_B, eDevice);

            ixroTec.ReadExcel(WriteSheet(listRows), ref listCurves, ref eDevice, ref eMode);
            // 17 curves: the trigger plus a Light and a TG curve for each channel. Edges 1200 and
            // 1500 make the single pulse 1200+300, and TG1's six edges make three pulses.
            Assert.Equal(17, listCurves.Count);
            Assert.Equal(eDeviceType.Device_A, eDevice);
            Assert.Equal(eRunMode.LianDong, eMode);
            Assert.Equal(new[] { new _stuPulse { nDelay = 1200, nWidth = 300 } }, listCurves[1].list_stuPulse);
            Assert.Equal(3, listCurves[2].list_stuPulse.Count);

            int nSlots = 0, nTrigCh = 0;
            double dFreq = 0;
            // The expectations put pulse 1200+300 in group 1 with delay 200, and TG1's third
            // pulse, 2000+500, in group 2 with delay 0. nTrigCh matches the 3 in the Trig3 rows.
            Assert.True(ixroTec.getReadCurve(ref listCurves, ref nSlots, ref dFreq, ref nTrigCh));
            Assert.Equal(3, nTrigCh);
            Assert.Equal(3, nSlots);
            Assert.Equal(333, dFreq);
            Assert.Equal(new _stuPulse { nDelay = 200, nWidth = 300, nGroup = 1 }, listCurves[1].list_stuPulse[0]);
            Assert.Equal(new _stuPulse { nDelay = 0, nWidth = 500, nGroup = 2 }, listCurves[2].list_stuPulse[2]);
        }

        [Fact]
        public void GetRealIP_ResolvesANameAndRefusesAnEmptyText()
        {
            string strIP = "";
            Assert.Equal(0, new IxroTec().getRealIP("localhost", ref strIP));
            Assert.Equal("127.0.0.1", strIP);
            // The one-argument overload also gives -1 for empty text.
            Assert.Equal(-1, new IxroTec().getRealIP(""));
        }
    }
}

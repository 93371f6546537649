using System;
using System.Collections.Generic;
using System.Linq;
using BX_LIB_Spac;
using BX_struct_space;
using LorreVex;

namespace DigitalMulCh_Dll
{
    /// <summary>
    /// Builds the command frames: cmd + strCmd + the fields joined by "," + "\r\n".
    /// </summary>
    public class Class_MultChDigital
    {
        //设置LED：通道，模式，AON上限，FLA上限，AON亮度，FLA亮度
        public string SetLED(string cmd, string strCmd, _stuGenerSoftCh stuGeneSoftIn)
        {
            return GetFrame(cmd, strCmd, stuGeneSoftIn.nCh, (int)stuGeneSoftIn.eMode, stuGeneSoftIn.nAONMax,
                stuGeneSoftIn.nFLAMax, stuGeneSoftIn.nBrightAON, stuGeneSoftIn.nBrightFLA);
        }

        public string ReadLED(string cmd, string strCmd, int nCh)
        {
            return GetFrame(cmd, strCmd, nCh);
        }

        public string AutoFeedBack(string cmd, string strCmd, bool bAuto)
        {
            return GetFrame(cmd, strCmd, bAuto ? 1 : 0);
        }

        public string setAutoFeedBackEnable(string cmd, string strCmd, bool bEnable)
        {
            return AutoFeedBack(cmd, strCmd, bEnable);
        }

        /// <summary>
        /// A command with no field.
        /// </summary>
        public string SaveParmInFlash(string cmd, string strCmd)
        {
            return GetFrame(cmd, strCmd);
        }

        /// <summary>
        /// The trigger channel, then per light channel its times field and its masks field.
        /// </summary>
        public string MultChParm(string cmd, string strCmd, string strTrigChanl, List<string> listD, List<string> listMaskD)
        {
            List<object> listFields = new List<object>();
            listFields.Add(strTrigChanl);
            for (int i = 0; i < listD.Count; i++)
            {
                listFields.Add(listD[i]);
                listFields.Add(listMaskD[i]);
            }
            return GetFrame(cmd, strCmd, listFields.ToArray());
        }

        public string LianDong_MultChChange(string cmd, string strCmd, eRunMode eRunModeIn)
        {
            return GetFrame(cmd, strCmd, (int)eRunModeIn);
        }

        public string SetParm(string cmd, string strCmd, List<string> list_ParmIn)
        {
            return GetFrame(cmd, strCmd, list_ParmIn.ToArray());
        }

        /// <summary>
        /// Turns a shown current in A into the device value of the mode, clamped to 0..4095. FLA
        /// drives twice the current of AON for the same value.
        /// </summary>
        public double GetRealFromShow(eTriggerMode eModeIn, double dShowIn)
        {
            double dSlope = eModeIn == eTriggerMode.FLA ? 4.4285 * 2 : 4.4285;
            double dReal = (dShowIn * 1000 - 61.964) / dSlope;
            return Math.Min(Math.Max(dReal, 0), 4095);
        }

        /// <summary>
        /// The current ranges of a mode. For brightness 255 the coefficients 10, 20 and 40 give
        /// 0.8 A, 2.1 A and 4.7 A through IxroTec.GetCurrent.
        /// </summary>
        public List<RangeValue> GetRangeValues(eTriggerMode eTrigMode)
        {
            string[] strCoeffs = eTrigMode == eTriggerMode.FLA ? new[] { "20", "40" } : new[] { "10", "20" };
            return strCoeffs.Select(str => new RangeValue { inc2 = str }).ToList();
        }

        private string GetFrame(string cmd, string strCmd, params object[] fields)
        {
            return cmd + strCmd + string.Join(",", fields) + "\r\n";
        }
    }

    /// <summary>
    /// Collects what arrives and parses the read replies: B (LED settings), D (timing of a trigger
    /// channel) and N (parameters).
    /// </summary>
    public class Class_MyJudgeString
    {
        public string strRecv = "";
        public double dCoeff = 1;

        public bool RecvReadstatus(ref string strRecvIn, ref _stuReturnRes2 stuResultResIn)
        {
            strRecv += strRecvIn;
            int nEnd;
            while ((nEnd = strRecv.IndexOf("\r\n")) != -1)
            {
                string strFrame = strRecv.Substring(0, nEnd);
                strRecv = strRecv.Substring(nEnd + 2);
                if (strFrame.Length < 3 || !strFrame.StartsWith("c0"))
                {
                    continue;
                }
                string[] strFields = strFrame.Length == 3 ? new string[0] : strFrame.Substring(3).Split(',');
                switch (strFrame[2])
                {
                    case 'B':
                        stuResultResIn.eRead = eReadG.LEDParm;
                        stuResultResIn.stuGenerSoftCh = GetLEDParm(strFields);
                        return true;
                    case 'D':
                        stuResultResIn.eRead = eReadG.Change;
                        stuResultResIn.list_stuPulseCurve = GetChange(strFields);
                        return true;
                    case 'N':
                        stuResultResIn.eRead = eReadG.Parm;
                        stuResultResIn.list_strParm = strFields.ToList();
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The fields of SetLED. The current comes back from the AON value as in SetLED3, read
        /// backwards.
        /// </summary>
        private _stuGenerSoftCh GetLEDParm(string[] strFields)
        {
            _stuGenerSoftCh stuRes = new _stuGenerSoftCh();
            stuRes.nCh = Int32.Parse(strFields[0]);
            stuRes.eMode = (eTriggerMode)Int32.Parse(strFields[1]);
            stuRes.nAONMax = Int32.Parse(strFields[2]);
            stuRes.nFLAMax = Int32.Parse(strFields[3]);
            stuRes.nBrightAON = Int32.Parse(strFields[4]);
            stuRes.nBrightFLA = Int32.Parse(strFields[5]);
            double dTemp = stuRes.nAONMax * 4.096 / 4096;
            stuRes.nCurrentMax = (0.7674418604651163 - dTemp * 0.25839793281653745) / dCoeff;
            return stuRes;
        }

        /// <summary>
        /// The trigger channel, then per light channel its times and masks. A pulse runs from a
        /// "1G0" time to the next "0G0" time.
        /// </summary>
        private List<_stuPulseCurve> GetChange(string[] strFields)
        {
            List<_stuPulseCurve> list_Res = new List<_stuPulseCurve>();
            _stuPulseCurve stuTrig = new _stuPulseCurve(0);
            stuTrig.strName = "Trig" + strFields[0];
            list_Res.Add(stuTrig);
            for (int i = 0; i < class_CurveName.strnamesL.Length && 2 * i + 2 < strFields.Length; i++)
            {
                _stuPulseCurve stuCurve = new _stuPulseCurve(0);
                stuCurve.strName = class_CurveName.strnamesL[i];
                string[] strTimes = strFields[2 * i + 1].Split(';');
                string[] strMasks = strFields[2 * i + 2].Split(';');
                int nStart = -1;
                for (int j = 0; j < strMasks.Length; j++)
                {
                    if (strMasks[j] == "1G0")
                    {
                        nStart = Int32.Parse(strTimes[j]);
                    }
                    else if (strMasks[j] == "0G0" && nStart != -1)
                    {
                        _stuPulse stuPulse = new _stuPulse();
                        stuPulse.nDelay = nStart;
                        stuPulse.nWidth = Int32.Parse(strTimes[j]) - nStart;
                        stuCurve.list_stuPulse.Add(stuPulse);
                        nStart = -1;
                    }
                }
                list_Res.Add(stuCurve);
            }
            return list_Res;
        }
    }
}

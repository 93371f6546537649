using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BX_LIB_Spac;

namespace BXExcelDll_space
{
    /// <summary>
    /// Reads the timing table that IxroTec.getCurve writes: a header row with the time
    /// coefficient, then for each curve a row of times and a row of masks, the name first in each.
    /// </summary>
    public class Class_ExcelCal
    {
        public double dTimeCoeff_Read = 0;
        public eRunMode eChWorkMode_Read = eRunMode.MultCh;

        /// <summary>
        /// Takes the trigger channel from the first Trig curve, and each Light and TG curve's
        /// times and masks, joined by ";", into listD/listMaskD and listT/listMaskT.
        /// </summary>
        public void GetReadRes(List<List<string>> listlist_readRes, ref string Trig,
            ref List<string> listD, ref List<string> listMaskD,
            ref List<string> listT, ref List<string> listMaskT)
        {
            dTimeCoeff_Read = Double.Parse(listlist_readRes[0][1], CultureInfo.InvariantCulture);
            eChWorkMode_Read = eRunMode.MultCh;
            bool bFindTrig = false;
            for (int i = 1; i + 1 < listlist_readRes.Count; i += 2)
            {
                string strName = listlist_readRes[i][0];
                string strTimes = string.Join(";", listlist_readRes[i].Skip(1).Where(str => str != ""));
                string strMasks = string.Join(";", listlist_readRes[i + 1].Skip(1).Where(str => str != ""));
                if (strName.StartsWith("Trig") && !bFindTrig)
                {
                    bFindTrig = true;
                    Trig = strName.Substring("Trig".Length);
                }
                else if (strName.StartsWith("Light"))
                {
                    listD.Add(strTimes);
                    listMaskD.Add(strMasks);
                }
                else if (strName.StartsWith("TG"))
                {
                    listT.Add(strTimes);
                    listMaskT.Add(strMasks);
                    // A camera trigger output with pulses means the linkage mode.
                    if (strTimes != "")
                    {
                        eChWorkMode_Read = eRunMode.LianDong;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The same table saved as text: one row a line, its cells separated by tabs.
    /// </summary>
    public class Class_TXTCal
    {
        public void ReadTXT(string fileName, ref string Trig,
            ref List<string> listD, ref List<string> listMaskD,
            ref List<string> listT, ref List<string> listMaskT)
        {
            List<List<string>> listlist_readRes = File.ReadAllLines(fileName).Select(str => str.Split('\t').ToList()).ToList();
            new Class_ExcelCal().GetReadRes(listlist_readRes, ref Trig, ref listD, ref listMaskD, ref listT, ref listMaskT);
        }
    }
}

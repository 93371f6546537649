using System.Collections.Generic;
using BX_LIB_Spac;
using LorreVex;

namespace BX_struct_space
{
    /// <summary>
    /// One pulse of a curve: it starts nDelay after the trigger and lasts nWidth. nGroup is the
    /// slot that getReadCurve puts it in.
    /// </summary>
    public struct _stuPulse
    {
        public int nDelay;
        public int nWidth;
        public int nGroup;
        public int nDelay_show;
        public int nWidth_show;

        public _stuPulse MyCopyTo()
        {
            return this;
        }
    }

    public struct _stuPulseCurve
    {
        public string strName;
        public List<_stuPulse> list_stuPulse;

        public _stuPulseCurve(int nCapacity)
        {
            strName = "";
            list_stuPulse = new List<_stuPulse>(nCapacity);
        }
    }

    /// <summary>
    /// Settings of one LED channel: the shown current in A, the device values of the AON and FLA
    /// limits, and the brightness.
    /// </summary>
    public struct _stuGenerSoftCh
    {
        public int nCh;
        public eTriggerMode eMode;
        public double nCurrentMax;
        public int nAONMax;
        public int nFLAMax;
        public int nBright;
        public int nBrightAON;
        public int nBrightFLA;

        public _stuGenerSoftCh MyCopyTo()
        {
            return this;
        }
    }

    /// <summary>
    /// A parsed read reply. eRead says which of the other fields holds the content.
    /// </summary>
    public struct _stuReturnRes2
    {
        public eReadG eRead;
        public _stuGenerSoftCh stuGenerSoftCh;              //eReadG.LEDParm
        public List<_stuPulseCurve> list_stuPulseCurve;     //eReadG.Change
        public List<string> list_strParm;                   //eReadG.Parm
    }

    /// <summary>
    /// One current range of a trigger mode. inc2 is its coefficient, as text.
    /// </summary>
    public class RangeValue
    {
        public string inc2;
    }
}

using System.Collections.Generic;
using DigitalMulCh_Dll;

namespace SNDevice_DLL_Space
{
    public enum eRead_DeviceSN
    {
        NONE,
        DeviceVersion
    }

    public struct _stuReturnRes
    {
        public eRead_DeviceSN eRead;
        public List<object> list_oContent;

        public _stuReturnRes(int nCapacity)
        {
            eRead = eRead_DeviceSN.NONE;
            list_oContent = new List<object>(nCapacity);
        }
    }

    /// <summary>
    /// The version query of the controller: the frame "c0V", answered by "c0V" and the version text.
    /// </summary>
    public class SNDevice_DLL
    {
        public string getDeviceVersion()
        {
            return new Class_MultChDigital().SaveParmInFlash("c0", "V");
        }

        /// <summary>
        /// Sets DeviceVersion and puts the version text first in list_oContent when strRecvIn
        /// holds a whole version reply; leaves stuResIn as it is otherwise.
        /// </summary>
        public void getRecvInfo(ref string strRecvIn, ref _stuReturnRes stuResIn)
        {
            int nStart = strRecvIn.IndexOf("c0V");
            int nEnd = nStart == -1 ? -1 : strRecvIn.IndexOf("\r\n", nStart);
            if (nEnd != -1)
            {
                stuResIn.eRead = eRead_DeviceSN.DeviceVersion;
                stuResIn.list_oContent.Insert(0, strRecvIn.Substring(nStart + 3, nEnd - nStart - 3));
            }
        }
    }
}

namespace BX_LIB_Spac
{
    public enum eDeviceType
    {
        Device_A,
        Device_B
    }

    /// <summary>
    /// Work mode of the trigger channels: multi-channel multi-level, or linkage with the camera
    /// trigger outputs.
    /// </summary>
    public enum eRunMode
    {
        MultCh,     //多通道多电平
        LianDong    //联动
    }

    /// <summary>
    /// Always-on (AON) or flash (FLA) output of an LED channel.
    /// </summary>
    public enum eTriggerMode
    {
        AON,
        FLA
    }

    /// <summary>
    /// Names of the curves in a timing table: the trigger inputs, the light channels and the
    /// camera trigger outputs, 8 of each.
    /// </summary>
    public static class class_CurveName
    {
        public static readonly string[] strnameTrig = { "Trig1", "Trig2", "Trig3", "Trig4", "Trig5", "Trig6", "Trig7", "Trig8" };
        public static readonly string[] strnamesL = { "Light1", "Light2", "Light3", "Light4", "Light5", "Light6", "Light7", "Light8" };
        public static readonly string[] strnamesT = { "TG1", "TG2", "TG3", "TG4", "TG5", "TG6", "TG7", "TG8" };
    }
}

namespace IxdaRex
{
    /// <summary>
    /// Fixed keys and file names; the values must stay as written because other code looks them up
    /// by these exact strings.
    /// </summary>
    public static class ResourceFactory
    {
        public static readonly string managerMap = "Log_ReadyStateChange_econnerror";
        public static readonly string categoryInstance = "Vibration_InputChange_no_access";
        public static readonly string timerPosition = "MidiChannelVolumeDescription";
        public static readonly string captionHandle = "GeneratedPackageName";
        public static readonly string childTimer = "AddressReportNamedImport";
        public static readonly string managerPosition = "GetDataMaterial_xnormal_yNormal";
        public static readonly string nameAvailable = "UnityNameLabel";
        public static readonly string generatorLength = "CompilableAutonumber";
        public static readonly string dataMap = "ScrollbarMargin";
        public static readonly string sessionCache = "PipeName";
        public static readonly string propStoreHandle = "MaterialClear";
        public static readonly string lockPosition = "EditBooleanTitle";
    }
}

// Stands in for the camera library LorvedorTofApiExt and its device: register and field names for
// nameof().
namespace LorvedorTofApiExt.StaticClasses
{
    public static class Reg
    {
        public const string Mode0 = "Mode0";
        public const string IllPower = "IllPower";
        public const string CmdEnablePassword = "CmdEnablePassword";
        public const string MixhVoltage = "MixhVoltage";
        public const string CalibCommand = "CalibCommand";

        public static class CalibStatus
        {
            public const string Status = "Status";
        }

        public static class t1_settings
        {
            public const string binning = "binning";
        }
    }
}

namespace COLORPLATFORM
{
    /// <summary>
    /// The monitor model that FullDisplay sizes its node grid and writes its tables for. Set
    /// MonitorModelName before a FullDisplay is created; a model never set is PA32UH, which takes
    /// the default grid.
    /// </summary>
    public class SCALARCONTROL
    {
        public enum SupportMonitorModel
        {
            PA32UH,
            PA329_2K,
            ULLUR14A_2K13,
            PA32A_2K12,
            PA32UT50,
            _5_SET_,
            MINERVA,
            MERCURY,
            PA32S_5120,
            VENUS
        }

        public static SupportMonitorModel MonitorModelName;
    }
}

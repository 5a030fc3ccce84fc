namespace GarlaRel.Models
{
    /// <summary>
    /// What the device page hands to the burn page: medium type, target drive and scheme.
    /// </summary>
    public class BurnISOModel
    {
        private static BurnISOModel instance;
        private static readonly object instanceLock = new object();

        private BurnISOModel()
        {
            CurDevMediumType = DeviceMediumType.DM_UNKNOWN;
        }

        public static BurnISOModel Instance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new BurnISOModel();
                }
                return instance;
            }
        }

        public DeviceMediumType CurDevMediumType { get; set; }

        public DeviceInfo CurSelectedTargetDev { get; set; }

        /// <summary>
        /// Only set for a USB target.
        /// </summary>
        public PartitionTypeInfo CurSelectedPartitionTypeInfo { get; set; }
    }
}

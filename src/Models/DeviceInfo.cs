namespace GarlaRel.Models
{
    /// <summary>
    /// A target drive. The lowercase property names are the ones the views bind to.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Name shown in the list, for a USB stick with its root in parentheses, e.g. "Kingston (E:)".
        /// </summary>
        public string deviceName { get; set; }

        /// <summary>
        /// Root of the drive, e.g. "E:\".
        /// </summary>
        public string rootDirectory { get; set; }

        /// <summary>
        /// Physical device number of the drive.
        /// </summary>
        public int deviceNum { get; set; }
    }
}

namespace GarlaRel.Models
{
    /// <summary>
    /// 起動イメージのOSのバーション
    /// </summary>
    public enum ISO_VERSION
    {
        OV_UNKNOWN = -1,    // 不明
        OV_WIN7,            // WIN7
        OV_WIN8,            // WIN8
        OV_WIN81,           // WIN8.1
        OV_WIN10,           // WIN10
        /// <summary>
        /// OV_MAX is 4. default(ISO_VERSION) is OV_WIN7, not OV_UNKNOWN.
        /// </summary>
        OV_MAX
    }

    /// <summary>
    /// 起動イメージのOSのバーション
    /// </summary>
    public enum ISO_VERSION_BIT
    {
        OVB_UNKNOWN = -1,       // 不明
        OVB_X86,                // 32-bit
        OVB_X64,                // 64-bit
        /// <summary>
        /// This OV_MAX is scoped to ISO_VERSION_BIT and equals 2, separate from the one in
        /// ISO_VERSION.
        /// </summary>
        OV_MAX
    }
}

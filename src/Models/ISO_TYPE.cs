namespace GarlaRel.Models
{    /// <summary>
     /// 起動イメージのOSのタイプ
     /// </summary>
    public enum ISO_TYPE
    {
        OT_UNKNOWN = -1,    // 不明
        OT_WIN,             // Windows
        OT_MAC,             // Apple
        /// <summary>
        /// OT_MAX is 2, and default(ISO_TYPE) is OT_WIN.
        /// </summary>
        OT_MAX
    }
}

namespace GarlaRel.Models
{
    /// <summary>
    /// 起動イメージのはいるターゲットのパーティションタイプ
    /// </summary>
    public enum TargetPartitionType
    {
        TPT_UNKNOWN = -1,    // 不明
        TPT_MBR,             // MBR
        TPT_GPT,             // GPT
        /// <summary>
        /// TPT_MAX is 2, and default(TargetPartitionType) is TPT_MBR.
        /// </summary>
        TPT_MAX
    }
}

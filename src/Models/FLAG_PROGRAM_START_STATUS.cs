/*
 * Program launch state; FPSS_UNKNOWN is -1, so the default value 0 is FPSS_STARTTING, not unknown.
 */
namespace GarlaRel.Models
{
    public enum FLAG_PROGRAM_START_STATUS
    {
        FPSS_UNKNOWN = -1,      // 不明
        FPSS_STARTTING,         // 起動中
        FPSS_START_SUCCESSED,   // 起動成功
        FPSS_START_FAILED,      // 起動失敗
        FPSS_START_MAX          // 最大
    }
}

/*
 * Steps of writing an ISO, numbered 0 to 3; BIPS_BURN_MAX is 4, the step count.
 */
namespace GarlaRel.Models
{
    public enum BURN_ISO_PROGRESS_STATUS
    {
        BIPS_UNKNOWN = -1,
        BIPS_DECRYPT_ISO = 0,   // 暗号化解除
        BIPS_UNZIP_ISO,         // ISO解凍
        BIPS_FORMAT_DEVICE,     // デバイスフォーマット
        BIPS_BURN_ISO,          // ISO書き込み
        BIPS_BURN_MAX
    }
}

/*
 * Classifies an ISO as unencrypted or encrypted, with -1 for unknown.
 */
namespace GarlaRel.Helper
{
    public enum ENCRYPT_DETECT
    {        
        ED_UNKNOWN = -1,      // 未知
        ED_UNENCRYPT_ISO,     // 非暗号化ISO(公式ISO)
        ED_ENCRYPT_ISO,       // 暗号化ISO(非公式)
        ED_MAX
    }
}

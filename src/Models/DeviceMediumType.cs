/*
 * Kind of target medium, disk or optical; DM_MAX is 2, the count of kinds.
 */
namespace GarlaRel.Models
{
    public enum DeviceMediumType
    {
        DM_UNKNOWN = -1,
        DM_DISK = 0,  // ディスク
        DM_CD_AND_DVD,  // CD/DVD-ROM
        DM_MAX
    }
}

/*
 * Result state of an ISO burn; BIS_BURN_MAX is 4, counting from BIS_UNBURN.
 */
namespace GarlaRel.Models
{
    public enum BURN_ISO_STATUS
    {
        BIS_UNKNOWN = -1,
        BIS_UNBURN = 0,
        BIS_BURNNING,
        BIS_BURN_SUCCESS,
        BIS_BURN_FAILED,
        BIS_BURN_MAX
    }
}

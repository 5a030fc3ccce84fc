/*
 * Cases of USB creation the guide tells apart; unknown is 0 here, so BGT_MAX is 4.
 */
namespace GarlaRel.Models
{
    public enum BootGuideType
    {
        BGT_UNKNOWN = 0,   // 不明
        BGT_ONE,            // 一つ目のUSBを制作する場合
        BGT_TWO,            // ２つ目のUSBを制作する場合
        BGT_THREE,          // ２つ目のUSB制作時にLinuxUEFIシステムの場合
        BGT_MAX             // 最大
    }
}

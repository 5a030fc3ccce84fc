/*
 * Internal download states; DOWNLOAD_UNKNOWN is 0, so default(DownloadStatus) means unknown.
 */
namespace GarlaRel.Models
{
    enum DownloadStatus
    {
        DOWNLOAD_UNKNOWN = 0,   // 不明
        DOWNLOAD_NORMAL,        // 通常ダウンロード中
        DOWNLOAD_ABNORMAL,      // 非正常
        DOWNLOAD_STOP,          // ダウンロード中断
        DOWNLOAD_COMPLETE,      // ダウンロード完了
        DOWNLOAD_MAX
    }
}

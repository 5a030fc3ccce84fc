using Downloader.Business.Contract.Enums;
using Downloader.Utils;

namespace GarlaRel.Services
{
    // ダウンロード進捗表示ハンドラ定義
    public delegate void DownloadProgressHandler(object sender, DownloadSpeedEventArgs args);
}

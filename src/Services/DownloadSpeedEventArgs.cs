using Downloader.Business.Contract.Enums;

namespace GarlaRel.Services
{
    // ダウンロード進捗表示ハンドラ定義
    public delegate void DownloadProgressHandler(object sender, DownloadSpeedEventArgs args);

    public class DownloadSpeedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Bytes in the file so far, a resumed part included.
        /// </summary>
        public long DownloadSize { get; set; }

        /// <summary>
        /// Bytes of the whole file.
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// Bytes a second.
        /// </summary>
        public long Speed { get; set; }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public double Progress { get; set; }
    }
}

namespace GarlaRel.Manager
{
    // バーン進捗通知定義
    public delegate void BurnProgressEventHandler(object sender, BurnProgressEventArgs e);

    public enum BURN_PROGRESS_FLAG
    {
        /// <summary>
        /// Only -1 means unknown, so default(BURN_PROGRESS_FLAG) is BPF_UNZIP. BPF_MAX is 5.
        /// </summary>
        BPF_UNKNOWN = -1,
        BPF_UNZIP,                  // 一時フォルダに解凍計算
        BPF_READ_INFO,              // UFDのbootファイルをisoからUFDにコピー計算
        BPF_FORMAT,                 // フォーマット
        BPF_BURNNING,               // バーン
        BPF_BURN_END,               // バーン完了終了
        BPF_MAX
    }

    public class BurnProgressEventArgs : System.EventArgs
    {
        public BurnProgressEventArgs()
        {
            BurnProgressFlag = BURN_PROGRESS_FLAG.BPF_UNKNOWN;
            CacheDirPath = string.Empty;
        }

        /// <summary>
        /// The phase the disc burn has reached.
        /// </summary>
        public BURN_PROGRESS_FLAG BurnProgressFlag { get; set; }

        /// <summary>
        /// Folder the image was extracted to for the burn.
        /// </summary>
        public string CacheDirPath { get; set; }

        /// <summary>
        /// Write speed of the drive, in 2048-byte sectors per second.
        /// </summary>
        public int WriteSpeed { get; set; }
    }
}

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
}

namespace GarlaRel.Models
{
    /// <summary>
    /// Shared state of the download: the image being downloaded.
    /// </summary>
    public class DownloadFileModel
    {
        private static DownloadFileModel instance;
        private static readonly object instanceLock = new object();

        private DownloadFileModel()
        {
            DlISOFileBaseInfo = new DlISOFileBaseInfo();
        }

        public static DownloadFileModel Instance()
        {
            // The lock makes concurrent first calls share one instance; DownloadService reads it
            // from its worker thread.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new DownloadFileModel();
                }
                return instance;
            }
        }

        public DlISOFileBaseInfo DlISOFileBaseInfo { get; set; }
    }
}

namespace GarlaRel.Models
{
    /// <summary>
    /// The image chosen for download.
    /// </summary>
    public class DlISOFileBaseInfo
    {
        public DlISOFileBaseInfo()
        {
            fileName = string.Empty;
            SourceFileName = string.Empty;
            UrlAddr = string.Empty;
        }

        /// <summary>
        /// Name shown to the user.
        /// </summary>
        public string fileName { get; set; }

        /// <summary>
        /// Name of the file in the download folder.
        /// </summary>
        public string SourceFileName { get; set; }

        /// <summary>
        /// Size of the whole image in bytes.
        /// </summary>
        public ulong fileSize { get; set; }

        /// <summary>
        /// Address the image is downloaded from.
        /// </summary>
        public string UrlAddr { get; set; }
    }
}

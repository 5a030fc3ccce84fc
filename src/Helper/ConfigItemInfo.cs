namespace GarlaRel.Helper
{
    /// <summary>
    /// The program's paths kept in GarlaRel.exe.config.
    /// </summary>
    public class ConfigItemInfo
    {
        /// <summary>
        /// Folder images are downloaded to.
        /// </summary>
        public string DownloadPath { get; set; }

        /// <summary>
        /// The image chosen for burning.
        /// </summary>
        public string SelectedPath { get; set; }
    }
}

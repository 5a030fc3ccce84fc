using GarlaRel.Manager;
using GarlaRel.Models;
using System;
using System.IO;

namespace GarlaRel.Helper
{
    public class FilePathHelper
    {
        private const string ConfigFileName = "GarlaRel.exe.config";
        private const string DownloadPathKey = "DownloadPath";
        private const string SelectedPathKey = "SelectedPath";

        private static FilePathHelper instance;
        private static readonly object instanceLock = new object();

        private FilePathHelper()
        {
        }

        public static FilePathHelper GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new FilePathHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Fills the paths from GarlaRel.exe.config, creating info when it is null. Without a
        /// DownloadPath setting the folder is "GarlaRel\Download" under the user's Documents (the
        /// program folder when there is no Documents folder); a relative setting is taken from
        /// the program folder. The download folder is created when missing. Without a
        /// SelectedPath setting the image currently chosen in DeviceMediumModel is used.
        /// </summary>
        public void LoadConfigItemInfo(ref ConfigItemInfo info)
        {
            if (info == null)
            {
                info = new ConfigItemInfo();
            }

            string downloadPath = string.Empty;
            string selectedPath = string.Empty;
            try
            {
                AppConfigHelper appConfig = new AppConfigHelper(ConfigFileName);
                downloadPath = appConfig.ReadConfig(DownloadPathKey);
                selectedPath = appConfig.ReadConfig(SelectedPathKey);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("FilePathHelper", string.Format("LoadConfigItemInfo, failed to read {0}: {1}", ConfigFileName, ex.Message));
            }

            if (string.IsNullOrWhiteSpace(downloadPath))
            {
                downloadPath = GetDefaultDownloadPath();
            }
            else if (!Path.IsPathRooted(downloadPath))
            {
                downloadPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, downloadPath);
            }

            try
            {
                if (!Directory.Exists(downloadPath))
                {
                    Directory.CreateDirectory(downloadPath);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("FilePathHelper", string.Format("LoadConfigItemInfo, failed to create {0}: {1}", downloadPath, ex.Message));
            }

            if (string.IsNullOrEmpty(selectedPath))
            {
                selectedPath = DeviceMediumModel.Instance().CurSelectedIsoPath ?? string.Empty;
            }

            info.DownloadPath = downloadPath;
            info.SelectedPath = selectedPath;
        }

        private static string GetDefaultDownloadPath()
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string baseFolder = string.IsNullOrEmpty(documents) ? AppDomain.CurrentDomain.BaseDirectory : documents;
            return Path.Combine(baseFolder, "GarlaRel", "Download");
        }
    }
}

using System;
using System.IO;

namespace GarlaRel.Helper
{
    /// <summary>
    /// Sizes in bytes. The space queries look at the drive that holds the given path and return 0
    /// when the drive cannot be read, so a caller never sees more room than there is.
    /// </summary>
    public static class DiskHelper
    {
        /// <summary>
        /// Free bytes available to the user on the drive that holds dir.
        /// </summary>
        public static long GetSpecifyDirectoryFreeSpace(string dir)
        {
            return GetHardDiskFreeSpace(dir);
        }

        /// <summary>
        /// Free bytes available to the user on the drive of root (a root such as "E:\" or any path
        /// on that drive).
        /// </summary>
        public static long GetHardDiskFreeSpace(string root)
        {
            try
            {
                return GetDrive(root).AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DiskHelper", string.Format("GetHardDiskFreeSpace {0}: {1}", root, ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// Total size in bytes of the drive of root; 0 when it cannot be read.
        /// </summary>
        public static long GetHardDiskTotalSpace(string root)
        {
            try
            {
                return GetDrive(root).TotalSize;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DiskHelper", string.Format("GetHardDiskTotalSpace {0}: {1}", root, ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// Bytes of all files under dir, subfolders included. Folders that cannot be read are
        /// skipped; a missing folder gives 0.
        /// </summary>
        public static long GetFolderSize(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return 0;
            }

            long size = 0;
            DirectoryInfo folder = new DirectoryInfo(dir);
            try
            {
                foreach (FileInfo file in folder.GetFiles())
                {
                    size += file.Length;
                }
                foreach (DirectoryInfo subFolder in folder.GetDirectories())
                {
                    size += GetFolderSize(subFolder.FullName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DiskHelper", string.Format("GetFolderSize {0}: {1}", dir, ex.Message));
            }
            return size;
        }

        private static DriveInfo GetDrive(string path)
        {
            string root = Path.GetPathRoot(Path.GetFullPath(path));
            return new DriveInfo(root);
        }
    }
}

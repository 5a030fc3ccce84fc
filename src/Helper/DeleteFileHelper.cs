using System.IO;

namespace GarlaRel.Helper
{
    /// <summary>
    /// Deletes even read-only entries (files extracted from an image are often read-only). A
    /// missing path is no error; any other failure is thrown to the caller.
    /// </summary>
    public static class DeleteFileHelper
    {
        public static void DeleteFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        /// <summary>
        /// Deletes the folder with everything in it.
        /// </summary>
        public static void DeleteFolder(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            DirectoryInfo folder = new DirectoryInfo(path);
            foreach (FileInfo file in folder.GetFiles("*", SearchOption.AllDirectories))
            {
                if ((file.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    file.Attributes = FileAttributes.Normal;
                }
            }
            foreach (DirectoryInfo subFolder in folder.GetDirectories("*", SearchOption.AllDirectories))
            {
                if ((subFolder.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    subFolder.Attributes &= ~FileAttributes.ReadOnly;
                }
            }
            if ((folder.Attributes & FileAttributes.ReadOnly) != 0)
            {
                folder.Attributes &= ~FileAttributes.ReadOnly;
            }
            Directory.Delete(path, true);
        }
    }
}

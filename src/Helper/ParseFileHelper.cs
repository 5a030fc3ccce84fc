using System.IO;

namespace GarlaRel.Helper
{
    public static class ParseFileHelper
    {
        /// <summary>
        /// Length of the file in bytes, 0 when it does not exist.
        /// </summary>
        public static ulong ParseFileSize(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return 0;
            }
            return (ulong)new FileInfo(path).Length;
        }
    }
}

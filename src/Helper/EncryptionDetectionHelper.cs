using System.IO;

namespace GarlaRel.Helper
{
    public static class EncryptionDetectionHelper
    {
        /// <summary>
        /// The first volume descriptor of an ISO 9660 image is sector 16 (16 * 2048 = 0x8000).
        /// </summary>
        private const long VolumeDescriptorOffset = 0x8000;

        /// <summary>
        /// The known start of the primary volume descriptor: type code 1, "CD001" and version 1.
        /// </summary>
        private static readonly byte[] PrimaryVolumeDescriptorHeader = { 0x01, 0x43, 0x44, 0x30, 0x30, 0x31, 0x01 };

        /// <summary>
        /// Tells a plain ISO ("CD001" at 0x8001) from one XOR-encoded with a single-byte key.
        /// The file is opened with FileShare.Read, so an image another process holds open for
        /// writing throws the sharing-violation IOException (HResult 0x80070020), which is not
        /// caught here.
        /// </summary>
        public static ENCRYPT_DETECT IsXOREncryption(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte key;
                return DetectXorKey(stream, out key);
            }
        }

        /// <summary>
        /// Reads the volume descriptor header of the image in stream. A plain header gives
        /// ED_UNENCRYPT_ISO with key 0. Otherwise the key is the stored type byte XOR 1, and it must
        /// turn every header byte into the expected one for ED_ENCRYPT_ISO. Anything else, a short
        /// file included, is ED_UNKNOWN. Used by FileConverter to recover the same key.
        /// </summary>
        internal static ENCRYPT_DETECT DetectXorKey(Stream stream, out byte key)
        {
            key = 0;
            byte[] header = new byte[PrimaryVolumeDescriptorHeader.Length];
            if (stream.Length < VolumeDescriptorOffset + header.Length)
            {
                return ENCRYPT_DETECT.ED_UNKNOWN;
            }

            stream.Seek(VolumeDescriptorOffset, SeekOrigin.Begin);
            int total = 0;
            while (total < header.Length)
            {
                int read = stream.Read(header, total, header.Length - total);
                if (read <= 0)
                {
                    return ENCRYPT_DETECT.ED_UNKNOWN;
                }
                total += read;
            }

            // "CD001" at 0x8001..0x8005 read as they are: a plain image.
            bool plain = true;
            for (int i = 1; i <= 5; i++)
            {
                if (header[i] != PrimaryVolumeDescriptorHeader[i])
                {
                    plain = false;
                    break;
                }
            }
            if (plain)
            {
                return ENCRYPT_DETECT.ED_UNENCRYPT_ISO;
            }

            byte candidate = (byte)(header[0] ^ PrimaryVolumeDescriptorHeader[0]);
            if (candidate == 0)
            {
                return ENCRYPT_DETECT.ED_UNKNOWN;
            }
            for (int i = 0; i < header.Length; i++)
            {
                if ((byte)(header[i] ^ candidate) != PrimaryVolumeDescriptorHeader[i])
                {
                    return ENCRYPT_DETECT.ED_UNKNOWN;
                }
            }

            key = candidate;
            return ENCRYPT_DETECT.ED_ENCRYPT_ISO;
        }

        /// <summary>
        /// True when a folder anywhere under root is empty, the sign of a copy that stopped short.
        /// System folders (such as "System Volume Information"), links and folders that cannot be
        /// read are skipped; a missing root gives false.
        /// </summary>
        public static bool HasEmptyFolder(string root)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return false;
            }
            return HasEmptySubFolder(new DirectoryInfo(root));
        }

        private static bool HasEmptySubFolder(DirectoryInfo folder)
        {
            DirectoryInfo[] subFolders;
            try
            {
                subFolders = folder.GetDirectories();
            }
            catch (System.Exception)
            {
                return false;
            }

            foreach (DirectoryInfo subFolder in subFolders)
            {
                if ((subFolder.Attributes & (FileAttributes.System | FileAttributes.ReparsePoint)) != 0)
                {
                    continue;
                }

                bool isEmpty;
                try
                {
                    isEmpty = subFolder.GetFileSystemInfos().Length == 0;
                }
                catch (System.Exception)
                {
                    continue;
                }

                if (isEmpty || HasEmptySubFolder(subFolder))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

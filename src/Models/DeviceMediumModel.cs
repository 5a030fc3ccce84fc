using System.Collections.Generic;

namespace GarlaRel.Models
{
    /// <summary>
    /// Shared state of the device and medium page: the image to burn and the partition schemes.
    /// </summary>
    public class DeviceMediumModel
    {
        private static DeviceMediumModel instance;
        private static readonly object instanceLock = new object();

        private DeviceMediumModel()
        {
            CurSelectedIsoPath = string.Empty;
            DownloadIsoShowName = string.Empty;

            // The names are placeholders until the page puts in the localized text.
            PartitionTypeInfo mbr = new PartitionTypeInfo();
            mbr.targetPartitionType = TargetPartitionType.TPT_MBR;
            mbr.partitionTypeName = "MBR";
            PartitionTypeInfo gpt = new PartitionTypeInfo();
            gpt.targetPartitionType = TargetPartitionType.TPT_GPT;
            gpt.partitionTypeName = "GPT";
            partitionTypeInfos = new List<PartitionTypeInfo>() { mbr, gpt };

            // MBR is preselected: it boots on BIOS machines and on most UEFI ones.
            defaultPartitionType = mbr;
        }

        public static DeviceMediumModel Instance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new DeviceMediumModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// Full path of the image to burn, downloaded or imported.
        /// </summary>
        public string CurSelectedIsoPath { get; set; }

        /// <summary>
        /// Display name of a downloaded image; empty for an imported one.
        /// </summary>
        public string DownloadIsoShowName { get; set; }

        /// <summary>
        /// The schemes offered: MBR and GPT.
        /// </summary>
        public List<PartitionTypeInfo> partitionTypeInfos { get; set; }

        /// <summary>
        /// The scheme selected when the page opens; one of partitionTypeInfos.
        /// </summary>
        public PartitionTypeInfo defaultPartitionType { get; set; }

        /// <summary>
        /// Set from the image scan: the image holds a Windows installer.
        /// </summary>
        public bool HasWinInst { get; set; }

        /// <summary>
        /// Set from the image scan: the image size does not match its content.
        /// </summary>
        public bool IsMismatchSize { get; set; }
    }
}

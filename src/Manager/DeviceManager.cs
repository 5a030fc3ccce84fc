using GarlaRel.Helper;
using GarlaRel.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarlaRel.Manager
{
    /// <summary>
    /// Lists the drives a burn can target: ready removable drives and optical drives.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// Both lists are always assigned, empty when nothing is found. Names read "Label (E:)";
        /// a drive without a label gets a generic name, since an optical drive without a disc or
        /// with a blank one has no label to read. deviceNum counts the entries of each list from 0.
        /// </summary>
        public void GetDriveInfo(out List<DeviceInfo> outUSBInfos, out List<DeviceInfo> outCDInfos)
        {
            outUSBInfos = new List<DeviceInfo>();
            outCDInfos = new List<DeviceInfo>();

            DriveInfo[] drives;
            try
            {
                drives = DriveInfo.GetDrives();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DeviceManager", string.Format("GetDriveInfo, {0}", ex.Message));
                return;
            }

            foreach (DriveInfo drive in drives)
            {
                try
                {
                    if (drive.DriveType == DriveType.Removable && drive.IsReady)
                    {
                        outUSBInfos.Add(CreateDeviceInfo(drive, "USB", outUSBInfos.Count));
                    }
                    else if (drive.DriveType == DriveType.CDRom)
                    {
                        outCDInfos.Add(CreateDeviceInfo(drive, "CD/DVD", outCDInfos.Count));
                    }
                }
                catch (Exception ex)
                {
                    // A drive that changes while it is read is left out of this listing.
                    LogHelper.WriteLog("DeviceManager", string.Format("GetDriveInfo {0}, {1}", drive.Name, ex.Message));
                }
            }
        }

        private static DeviceInfo CreateDeviceInfo(DriveInfo drive, string defaultLabel, int deviceNum)
        {
            string label = drive.IsReady ? drive.VolumeLabel : string.Empty;
            if (string.IsNullOrEmpty(label))
            {
                label = defaultLabel;
            }

            DeviceInfo info = new DeviceInfo();
            info.deviceName = string.Format("{0} ({1})", label, drive.Name.TrimEnd('\\'));
            info.rootDirectory = drive.Name;
            info.deviceNum = deviceNum;
            return info;
        }
    }
}

// Stand-in for the outside BurnIsoManager library, the USB bootable writer. Its image scan is
// real (it reads the ISO with DiscUtils: ISO 9660, or UDF where the image has it); listing sticks uses the drives Windows reports;
// formatting and copying are the device: this plain stand-in writes nothing and reports that the
// device could not be prepared.
using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Udf;
using System;
using System.IO;
using System.Linq;

namespace BurnIsoManager
{
    public enum ACTION_TYPE
    {
        AT_ACTION_UNKNOWN = -1,
        AT_ACTION_FORMAT_START,
        AT_ACTION_FORMAT,
        AT_ACTION_COPY,
        AT_ACTION_END
    }

    public enum ERROR_CODE
    {
        EC_SUCCESS = 0,
        EC_DEVICE_UNAVAILABLE = 1
    }

    public class ScanIsoEventArgs : EventArgs
    {
        public bool HasWinInst { get; set; }
        public bool IsMismatchSize { get; set; }
    }

    public class BurnIsoProgressEventArgs : EventArgs
    {
        public ACTION_TYPE ActionType { get; set; }
        public float ProgressValue { get; set; }
    }

    public delegate void RefreshDeviceBeginHandler(object sender);
    public delegate void RefreshDeviceHandler(object sender, string devName, int devNum);
    public delegate void RefreshDeviceEndHandler(object sender);
    public delegate void ScanIsoHandler(object sender, ScanIsoEventArgs args);
    public delegate void BurnIsoProgressHandler(object sender, BurnIsoProgressEventArgs args);
    public delegate void BurnIsoFailedHandler(object sender, ERROR_CODE errorCode);

    public class UDiskBootable
    {
        private static readonly UDiskBootable instance = new UDiskBootable();
        private string deviceName;
        private string isoPath;

        public static UDiskBootable Instance()
        {
            return instance;
        }

        public event RefreshDeviceBeginHandler RefreshDeviceBeginEvent;
        public event RefreshDeviceHandler RefreshDeviceEvent;
        public event RefreshDeviceEndHandler RefreshDeviceEndEvent;
        public event ScanIsoHandler ScanIsoEvent;
        public event BurnIsoProgressHandler BurnIsoProgressEvent;
        public event BurnIsoFailedHandler BurnIsoFailedEvent;

        /// <summary>
        /// Reports each ready removable drive as "Label (E:)" with a running number.
        /// </summary>
        public void RefreshDevice()
        {
            RefreshDeviceBeginEvent?.Invoke(this);
            int number = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    RefreshDeviceEvent?.Invoke(this, string.Format("{0} ({1})", drive.VolumeLabel, drive.Name.TrimEnd('\\')), number++);
                }
            }
            RefreshDeviceEndEvent?.Invoke(this);
        }

        /// <summary>
        /// Reads the image: 0 when it is a readable ISO 9660 image, 1 otherwise. ScanIsoEvent tells
        /// whether it holds a Windows installer (sources/install.wim, .esd or .swm) and whether the
        /// file is shorter than the volume it declares.
        /// </summary>
        public int UpdateParamOptionsByScan(string iso)
        {
            ScanIsoEventArgs args = new ScanIsoEventArgs();
            int result = 0;
            try
            {
                using (FileStream stream = new FileStream(iso, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] descriptor = new byte[2048];
                    stream.Position = 0x8000;
                    if (stream.Read(descriptor, 0, descriptor.Length) != descriptor.Length)
                    {
                        throw new InvalidDataException("no volume descriptor");
                    }
                    long blocks = BitConverter.ToUInt32(descriptor, 80);
                    long blockSize = BitConverter.ToUInt16(descriptor, 128);
                    args.IsMismatchSize = stream.Length < blocks * blockSize;

                    stream.Position = 0;
                    // Windows images keep their files in UDF; the ISO 9660 tree may hold only a readme.
                    DiscFileSystem reader = UdfReader.Detect(stream) ? (DiscFileSystem)new UdfReader(stream) : new CDReader(stream, true, true);
                    args.HasWinInst = reader.FileExists(@"sources\install.wim") || reader.FileExists(@"sources\install.esd")
                        || (reader.DirectoryExists("sources") && reader.GetFiles("sources").Any(IsSplitInstallImage));
                }
                isoPath = iso;
            }
            catch (Exception)
            {
                result = 1;
            }
            ScanIsoEvent?.Invoke(this, args);
            return result;
        }

        /// <summary>
        /// "sources\install.swm", "sources\install2.swm": a part of a split install image. The ISO
        /// 9660 tree is opened with its ";1" versions hidden, since DiscUtils matches a search
        /// pattern against the name with its version.
        /// </summary>
        private static bool IsSplitInstallImage(string path)
        {
            string name = path.Substring(path.LastIndexOf('\\') + 1);
            return name.StartsWith("install", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".swm", StringComparison.OrdinalIgnoreCase);
        }

        public void InitDefaultParamOptins()
        {
            deviceName = null;
            isoPath = null;
        }

        public void UpdateParamOptionsByDevice(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public void UpdateParamOptionsByPartitionScheme(int partitionScheme)
        {
        }

        public bool IsReadyForFormat()
        {
            return !string.IsNullOrEmpty(deviceName) && !string.IsNullOrEmpty(isoPath);
        }

        /// <summary>
        /// The device is not driven by this stand-in: the format fails with EC_DEVICE_UNAVAILABLE.
        /// </summary>
        public ulong FormatStart()
        {
            BurnIsoProgressEvent?.Invoke(this, new BurnIsoProgressEventArgs() { ActionType = ACTION_TYPE.AT_ACTION_FORMAT_START, ProgressValue = 0 });
            BurnIsoFailedEvent?.Invoke(this, ERROR_CODE.EC_DEVICE_UNAVAILABLE);
            return (ulong)ERROR_CODE.EC_DEVICE_UNAVAILABLE;
        }

        public void FormatStop()
        {
        }
    }
}

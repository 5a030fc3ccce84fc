using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Udf;
using GarlaRel.Helper;
using IMAPI2.Interop;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace GarlaRel.Manager
{
    /// <summary>
    /// Burns an image to a CD/DVD: the image is extracted into a cache folder, and that folder is
    /// written to the disc as a new bootable UDF file system through IMAPI2.
    /// </summary>
    public class BurnManager
    {
        // BurnDVD results read by BurnISOViewModel; any other value is an IMAPI2 HRESULT.
        public const uint BurnSucceeded = 1;
        public const uint DiscTooSmall = 2;
        public const uint ImageUnreadable = 252;
        public const uint ImageMissing = 253;
        public const uint ExtractionIncomplete = 254;
        public const uint DiscNotWritable = 255;

        // imapi2fserror.h / imapi2error.h: the content does not fit on the disc.
        private const int IMAPI_E_IMAGE_SIZE_LIMIT = unchecked((int)0xC0AAB120);
        private const int IMAPI_E_IMAGE_TOO_BIG = unchecked((int)0xC0AAB121);
        private const int E_IMAPI_DF2DATA_STREAM_TOO_LARGE_FOR_CURRENT_MEDIA = unchecked((int)0xC0AA0404);

        private const string ClientName = "GarlaRel";
        private const int CopyBufferSize = 1024 * 1024;

        private static BurnManager instance;
        private static readonly object instanceLock = new object();

        private readonly object writeLock = new object();
        private volatile bool cancelBurn;
        private IDiscFormat2Data writingFormat;
        private IMAPI_FORMAT2_DATA_WRITE_ACTION lastWriteAction;

        public event BurnProgressEventHandler BurnProgressEvent;

        private BurnManager()
        {
        }

        public static BurnManager GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new BurnManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Extracts isoPath into cacheDir and burns cacheDir to the disc in drive ("E:"), on the
        /// calling thread. Returns 1 when done, 2 when the disc is too small, 252 when the image
        /// cannot be read, 253 when it is missing, 254 when the extraction stopped short (or was
        /// cancelled), 255 when the disc cannot be written, otherwise the IMAPI2 HRESULT. The
        /// cache folder is left for the caller to delete.
        /// </summary>
        public uint BurnDVD(string drive, string isoPath, string cacheDir)
        {
            cancelBurn = false;
            string bootImagePath = null;
            try
            {
                RaiseBurnProgress(BURN_PROGRESS_FLAG.BPF_UNZIP, string.Empty, 0);
                if (string.IsNullOrEmpty(isoPath) || !File.Exists(isoPath))
                {
                    LogHelper.WriteLog("BurnManager", string.Format("BurnDVD, image {0} does not exist.", isoPath));
                    return ImageMissing;
                }

                string volumeLabel;
                EmulationType bootEmulation;
                uint result = ExtractImage(isoPath, cacheDir, out volumeLabel, out bootImagePath, out bootEmulation);
                if (result != BurnSucceeded)
                {
                    return result;
                }
                if (cancelBurn)
                {
                    return ExtractionIncomplete;
                }

                result = WriteFolderToDisc(drive, cacheDir, volumeLabel, bootImagePath, bootEmulation);
                LogHelper.WriteLog("BurnManager", string.Format("BurnDVD {0} to {1}, result {2} (0x{2:X8}).", isoPath, drive, result));
                return result;
            }
            finally
            {
                if (bootImagePath != null)
                {
                    try
                    {
                        File.Delete(bootImagePath);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("BurnManager", string.Format("BurnDVD, failed to delete {0}, {1}", bootImagePath, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Stops an extraction in progress and cancels a write under way. It never blocks: the
        /// write is cancelled from a pool thread, and again from the writer's next progress
        /// event, since the writer may only take the call between its own steps.
        /// </summary>
        public void CancelBurnDVD()
        {
            cancelBurn = true;
            IDiscFormat2Data format;
            lock (writeLock)
            {
                format = writingFormat;
            }

            if (format != null)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        format.CancelWrite();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("BurnManager", string.Format("CancelBurnDVD, CancelWrite 0x{0:X8}, {1}", ex.HResult, ex.Message));
                    }
                });
            }
            LogHelper.WriteLog("BurnManager", "CancelBurnDVD.");
        }

        /// <summary>
        /// Copies every directory and file of the image into cacheDir, without the ISO9660
        /// version suffix, and saves the El Torito boot image, when there is one, to a temporary
        /// file.
        /// </summary>
        private uint ExtractImage(string isoPath, string cacheDir, out string volumeLabel, out string bootImagePath, out EmulationType bootEmulation)
        {
            volumeLabel = string.Empty;
            bootImagePath = null;
            bootEmulation = EmulationType.EmulationNone;

            FileStream isoStream;
            try
            {
                isoStream = new FileStream(isoPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return ImageMissing;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("BurnManager", string.Format("ExtractImage, cannot open {0}, {1}", isoPath, ex.Message));
                return ImageUnreadable;
            }

            using (isoStream)
            {
                CDReader reader;
                try
                {
                    reader = new CDReader(isoStream, true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("BurnManager", string.Format("ExtractImage, {0} is not a readable image, {1}", isoPath, ex.Message));
                    return ImageUnreadable;
                }

                using (reader)
                {
                    try
                    {
                        // Windows images keep their files in UDF; the ISO 9660 tree may hold only a readme.
                        DiscFileSystem files = UdfReader.Detect(isoStream) ? (DiscFileSystem)new UdfReader(isoStream) : reader;
                        volumeLabel = reader.VolumeLabel;
                        Directory.CreateDirectory(cacheDir);
                        foreach (string directory in files.GetDirectories(string.Empty, "*.*", SearchOption.AllDirectories))
                        {
                            Directory.CreateDirectory(Path.Combine(cacheDir, directory.TrimStart('\\')));
                        }

                        byte[] buffer = new byte[CopyBufferSize];
                        foreach (string file in files.GetFiles(string.Empty, "*.*", SearchOption.AllDirectories))
                        {
                            if (!CopyImageFile(files, file, Path.Combine(cacheDir, LocalRelativePath(file)), buffer))
                            {
                                return ExtractionIncomplete;
                            }
                        }

                        if (reader.HasBootImage)
                        {
                            bootImagePath = Path.GetTempFileName();
                            using (Stream bootImage = reader.OpenBootImage())
                            using (FileStream target = new FileStream(bootImagePath, FileMode.Create, FileAccess.Write))
                            {
                                bootImage.CopyTo(target);
                            }
                            // The El Torito media type numbers are the same in DiscUtils and IMAPI2.
                            bootEmulation = (EmulationType)(int)reader.BootEmulation;
                        }
                    }
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        LogHelper.WriteLog("BurnManager", string.Format("ExtractImage {0} to {1}, {2}", isoPath, cacheDir, ex.Message));
                        return ExtractionIncomplete;
                    }
                }
            }

            return BurnSucceeded;
        }

        /// <summary>
        /// False when the copy was cancelled or came out shorter than the file in the image.
        /// </summary>
        private bool CopyImageFile(DiscFileSystem reader, string file, string targetPath, byte[] buffer)
        {
            using (Stream source = reader.OpenFile(file, FileMode.Open, FileAccess.Read))
            using (FileStream target = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
            {
                long copied = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cancelBurn)
                    {
                        LogHelper.WriteLog("BurnManager", "ExtractImage cancelled.");
                        return false;
                    }
                    target.Write(buffer, 0, read);
                    copied += read;
                }

                if (copied != source.Length)
                {
                    LogHelper.WriteLog("BurnManager", string.Format("ExtractImage, {0}: {1} of {2} bytes.", file, copied, source.Length));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// "\SOURCES\SETUP.EXE;1" gives "SOURCES\SETUP.EXE", "\README.;1" gives "README".
        /// </summary>
        private static string LocalRelativePath(string imagePath)
        {
            string relative = imagePath.TrimStart('\\');
            int versionSeparator = relative.LastIndexOf(';');
            if (versionSeparator > relative.LastIndexOf('\\'))
            {
                relative = relative.Substring(0, versionSeparator);
            }
            return relative.TrimEnd('.');
        }

        private uint WriteFolderToDisc(string drive, string cacheDir, string volumeLabel, string bootImagePath, EmulationType bootEmulation)
        {
            IDiscRecorder2 recorder = null;
            MsftDiscFormat2Data format = null;
            MsftFileSystemImage fileSystemImage = null;
            BootOptions bootOptions = null;
            IStream bootStream = null;
            IFsiDirectoryItem root = null;
            IFileSystemImageResult imageResult = null;
            IStream imageStream = null;
            try
            {
                // Read the disc.
                RaiseBurnProgress(BURN_PROGRESS_FLAG.BPF_READ_INFO, string.Empty, 0);
                recorder = CdDvdDriver.Instance().FindRecorder(drive);
                if (recorder == null)
                {
                    LogHelper.WriteLog("BurnManager", string.Format("WriteFolderToDisc, no recorder at {0}.", drive));
                    return DiscNotWritable;
                }

                format = new MsftDiscFormat2Data();
                format.Recorder = recorder;
                format.ClientName = ClientName;
                IMAPI_MEDIA_PHYSICAL_TYPE mediaType = format.CurrentPhysicalMediaType;
                if (mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN)
                {
                    return unchecked((uint)CdDvdDriver.E_IMAPI_RECORDER_MEDIA_NO_MEDIA);
                }
                if (!format.IsCurrentMediaSupported(recorder) || format.WriteProtectStatus != 0)
                {
                    LogHelper.WriteLog("BurnManager", string.Format("WriteFolderToDisc, {0} cannot be written.", mediaType));
                    return DiscNotWritable;
                }

                bool blank = format.MediaHeuristicallyBlank;
                bool rewritable = CdDvdDriver.IsRewritable(mediaType);
                if (!blank && !rewritable)
                {
                    LogHelper.WriteLog("BurnManager", string.Format("WriteFolderToDisc, {0} already holds data.", mediaType));
                    return DiscNotWritable;
                }

                long capacity = blank ? format.FreeSectorsOnMedia : format.TotalSectorsOnMedia;
                if (GetFolderSectors(cacheDir) > capacity)
                {
                    return DiscTooSmall;
                }
                if (cancelBurn)
                {
                    return ExtractionIncomplete;
                }

                // Clear a rewritable disc that holds data: sequential media is erased, media that
                // can be overwritten in place is written from its first sector.
                RaiseBurnProgress(BURN_PROGRESS_FLAG.BPF_FORMAT, string.Empty, 0);
                if (!blank)
                {
                    if (mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW || mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW)
                    {
                        EraseDisc(recorder);
                    }
                    else
                    {
                        format.ForceOverwrite = true;
                    }
                }

                fileSystemImage = new MsftFileSystemImage();
                fileSystemImage.ChooseImageDefaults(recorder);
                if (!blank)
                {
                    // The defaults count only the free sectors the disc had before it was cleared.
                    fileSystemImage.FreeMediaBlocks = (int)capacity;
                }
                // UDF alone, as on Windows' own install discs: ISO 9660 refuses files of 2 GB or more (install.wim).
                fileSystemImage.FileSystemsToCreate = FsiFileSystems.FsiFileSystemUDF;
                SetVolumeName(fileSystemImage, volumeLabel);

                if (bootImagePath != null)
                {
                    // STGM_READ | STGM_SHARE_DENY_WRITE, FILE_ATTRIBUTE_NORMAL.
                    SHCreateStreamOnFileEx(bootImagePath, 0x00000020, 0x00000080, false, null, out bootStream);
                    bootOptions = new BootOptions();
                    bootOptions.PlatformId = PlatformId.PlatformX86;
                    bootOptions.Emulation = bootEmulation;
                    bootOptions.AssignBootImage(bootStream);
                    fileSystemImage.BootImageOptions = bootOptions;
                }

                root = fileSystemImage.Root;
                root.AddTree(cacheDir, false);
                imageResult = fileSystemImage.CreateResultImage();
                imageStream = imageResult.ImageStream;

                // Write.
                RaiseBurnProgress(BURN_PROGRESS_FLAG.BPF_BURNNING, cacheDir, GetWriteSpeed(format, mediaType));
                lock (writeLock)
                {
                    if (cancelBurn)
                    {
                        return ExtractionIncomplete;
                    }
                    writingFormat = format;
                    lastWriteAction = (IMAPI_FORMAT2_DATA_WRITE_ACTION)(-1);
                }

                IConnectionPoint connectionPoint = null;
                int cookie = 0;
                try
                {
                    Guid eventsId = typeof(DDiscFormat2DataEvents).GUID;
                    ((IConnectionPointContainer)format).FindConnectionPoint(ref eventsId, out connectionPoint);
                    connectionPoint.Advise(new WriteEventsSink(this), out cookie);

                    format.Write(imageStream);
                }
                finally
                {
                    lock (writeLock)
                    {
                        writingFormat = null;
                    }
                    if (connectionPoint != null && cookie != 0)
                    {
                        connectionPoint.Unadvise(cookie);
                    }
                    CdDvdDriver.ReleaseComObject(connectionPoint);
                }

                RaiseBurnProgress(BURN_PROGRESS_FLAG.BPF_BURN_END, cacheDir, 0);
                return BurnSucceeded;
            }
            catch (COMException ex)
            {
                LogHelper.WriteLog("BurnManager", string.Format("WriteFolderToDisc {0}, 0x{1:X8}, {2}", drive, ex.ErrorCode, ex.Message));
                if (ex.ErrorCode == IMAPI_E_IMAGE_SIZE_LIMIT || ex.ErrorCode == IMAPI_E_IMAGE_TOO_BIG || ex.ErrorCode == E_IMAPI_DF2DATA_STREAM_TOO_LARGE_FOR_CURRENT_MEDIA)
                {
                    return DiscTooSmall;
                }
                return unchecked((uint)ex.ErrorCode);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                LogHelper.WriteLog("BurnManager", string.Format("WriteFolderToDisc {0}, {1}", drive, ex.Message));
                return DiscNotWritable;
            }
            finally
            {
                CdDvdDriver.ReleaseComObject(imageStream);
                CdDvdDriver.ReleaseComObject(imageResult);
                CdDvdDriver.ReleaseComObject(root);
                CdDvdDriver.ReleaseComObject(fileSystemImage);
                CdDvdDriver.ReleaseComObject(bootOptions);
                CdDvdDriver.ReleaseComObject(bootStream);
                CdDvdDriver.ReleaseComObject(format);
                CdDvdDriver.ReleaseComObject(recorder);
            }
        }

        private static void EraseDisc(IDiscRecorder2 recorder)
        {
            MsftDiscFormat2Erase erase = new MsftDiscFormat2Erase();
            try
            {
                erase.Recorder = recorder;
                erase.ClientName = ClientName;
                erase.FullErase = false;
                erase.EraseMedia();
            }
            finally
            {
                CdDvdDriver.ReleaseComObject(erase);
            }
        }

        /// <summary>
        /// The image label is kept when the file systems accept it; otherwise IMAPI2 keeps its
        /// own default label.
        /// </summary>
        private static void SetVolumeName(IFileSystemImage fileSystemImage, string volumeLabel)
        {
            if (string.IsNullOrEmpty(volumeLabel))
            {
                return;
            }
            try
            {
                fileSystemImage.VolumeName = volumeLabel;
            }
            catch (COMException ex)
            {
                LogHelper.WriteLog("BurnManager", string.Format("SetVolumeName {0}, 0x{1:X8}", volumeLabel, ex.ErrorCode));
            }
        }

        /// <summary>
        /// Sectors the files of the folder take at least, each file rounded up to whole sectors.
        /// </summary>
        private static long GetFolderSectors(string folder)
        {
            long sectors = 0;
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                sectors += (new FileInfo(file).Length + CdDvdDriver.SectorSize - 1) / CdDvdDriver.SectorSize;
            }
            return sectors;
        }

        /// <summary>
        /// Write speed in sectors per second, never 0 because the burn page divides by it. When
        /// the drive does not report one, 16x CD (1200) or about 4x DVD (2700) is assumed.
        /// </summary>
        private static int GetWriteSpeed(IDiscFormat2Data format, IMAPI_MEDIA_PHYSICAL_TYPE mediaType)
        {
            int speed = 0;
            try
            {
                speed = format.CurrentWriteSpeed;
            }
            catch (COMException ex)
            {
                LogHelper.WriteLog("BurnManager", string.Format("GetWriteSpeed, 0x{0:X8}", ex.ErrorCode));
            }

            if (speed > 0)
            {
                return speed;
            }
            bool cd = mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR || mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW;
            return cd ? 1200 : 2700;
        }

        /// <summary>
        /// Progress of Write, about every half second: passes a pending cancel on to the writer
        /// and reports the finalization.
        /// </summary>
        private void OnWriteUpdate(object sender, object progress)
        {
            try
            {
                if (cancelBurn)
                {
                    ((IDiscFormat2Data)sender).CancelWrite();
                    return;
                }

                IMAPI_FORMAT2_DATA_WRITE_ACTION action = ((IDiscFormat2DataEventArgs)progress).CurrentAction;
                if (action != lastWriteAction)
                {
                    lastWriteAction = action;
                    LogHelper.WriteLog("BurnManager", string.Format("Write, {0}", action));
                    if (action == IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION)
                    {
                        RaiseBurnProgress(BURN_PROGRESS_FLAG.BPF_BURN_END, string.Empty, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("BurnManager", string.Format("OnWriteUpdate, {0}", ex.Message));
            }
        }

        private void RaiseBurnProgress(BURN_PROGRESS_FLAG flag, string cacheDirPath, int writeSpeed)
        {
            BurnProgressEventHandler handler = BurnProgressEvent;
            if (handler != null)
            {
                BurnProgressEventArgs args = new BurnProgressEventArgs();
                args.BurnProgressFlag = flag;
                args.CacheDirPath = cacheDirPath;
                args.WriteSpeed = writeSpeed;
                handler(this, args);
            }
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateStreamOnFileEx(string pszFile, uint grfMode, uint dwAttributes,
            [MarshalAs(UnmanagedType.Bool)] bool fCreate, IStream pstmTemplate, out IStream ppstm);

        /// <summary>
        /// Receives the writer's Update calls through IDispatch, so it has to be visible to COM.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        public sealed class WriteEventsSink : DDiscFormat2DataEvents
        {
            private readonly BurnManager owner;

            internal WriteEventsSink(BurnManager owner)
            {
                this.owner = owner;
            }

            public void Update(object sender, object progress)
            {
                owner.OnWriteUpdate(sender, progress);
            }
        }
    }
}

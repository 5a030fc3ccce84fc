using GarlaRel.Helper;
using GarlaRel.Models;
using IMAPI2.Interop;
using System;
using System.Runtime.InteropServices;

namespace GarlaRel.Manager
{
    /// <summary>
    /// Reads the state of the disc in an optical drive through IMAPI2.
    /// </summary>
    public class CdDvdDriver
    {
        /// <summary>
        /// IMAPI2 sectors are 2048 bytes.
        /// </summary>
        internal const long SectorSize = 2048;

        /// <summary>
        /// E_IMAPI_RECORDER_MEDIA_NO_MEDIA (imapi2error.h): there is no disc in the drive.
        /// </summary>
        internal const int E_IMAPI_RECORDER_MEDIA_NO_MEDIA = unchecked((int)0xC0AA0202);

        private static CdDvdDriver instance;
        private static readonly object instanceLock = new object();

        private CdDvdDriver()
        {
        }

        public static CdDvdDriver Instance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new CdDvdDriver();
                }
                return instance;
            }
        }

        /// <summary>
        /// Reads the disc of the recorder mounted at root ("E:\" or "E:"). Never throws: what could
        /// not be read keeps its default, so a drive that is not found, or a failure, reads as an
        /// empty drive.
        /// </summary>
        public CDDVDAttributes AnalysisCdDvdAttributes(string root)
        {
            CDDVDAttributes attributes = new CDDVDAttributes();
            IDiscRecorder2 recorder = null;
            MsftDiscFormat2Data format = null;
            try
            {
                recorder = FindRecorder(root);
                if (recorder == null)
                {
                    LogHelper.WriteLog("CdDvdDriver", string.Format("AnalysisCdDvdAttributes, no recorder at {0}.", root));
                    return attributes;
                }

                format = new MsftDiscFormat2Data();
                format.Recorder = recorder;
                try
                {
                    attributes.CurrentPhysicalMediaType = format.CurrentPhysicalMediaType;
                    attributes.HasMedia = attributes.CurrentPhysicalMediaType != IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN;
                }
                catch (COMException ex)
                {
                    // Only "no media" is an empty drive. Any other failure (a disc still spinning
                    // up, a disc upside down) is a disc that is there but not ready.
                    attributes.HasMedia = ex.ErrorCode != E_IMAPI_RECORDER_MEDIA_NO_MEDIA;
                    LogHelper.WriteLog("CdDvdDriver", string.Format("AnalysisCdDvdAttributes, media type of {0}: 0x{1:X8}", root, ex.ErrorCode));
                    return attributes;
                }

                if (!attributes.HasMedia)
                {
                    return attributes;
                }

                try
                {
                    attributes.WriteProtectState = format.WriteProtectStatus;
                }
                catch (COMException ex)
                {
                    // Media the writer does not support may not report it; it is then rejected
                    // as not ready below.
                    LogHelper.WriteLog("CdDvdDriver", string.Format("AnalysisCdDvdAttributes, write protect of {0}: 0x{1:X8}", root, ex.ErrorCode));
                }

                if (format.IsCurrentMediaSupported(recorder))
                {
                    bool blank = format.MediaHeuristicallyBlank;
                    bool rewritable = IsRewritable(attributes.CurrentPhysicalMediaType);
                    attributes.IsReady = blank || rewritable;
                    if (attributes.IsReady)
                    {
                        // A rewritable disc with data is erased or overwritten by the burn, so its
                        // whole capacity counts.
                        long sectors = blank ? format.FreeSectorsOnMedia : format.TotalSectorsOnMedia;
                        attributes.CurrentMediaSize = sectors * SectorSize;
                    }
                }

                LogHelper.WriteLog("CdDvdDriver", string.Format("AnalysisCdDvdAttributes {0}: type {1}, ready {2}, protect {3}, size {4}",
                    root, attributes.CurrentPhysicalMediaType, attributes.IsReady, attributes.WriteProtectState, attributes.CurrentMediaSize));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("CdDvdDriver", string.Format("AnalysisCdDvdAttributes {0} Exception 0x{1:X8}, {2}", root, ex.HResult, ex.Message));
            }
            finally
            {
                ReleaseComObject(format);
                ReleaseComObject(recorder);
            }

            return attributes;
        }

        /// <summary>
        /// The initialized recorder whose volume paths include root ("E:\" or "E:"), or null. The
        /// caller releases it.
        /// </summary>
        internal IDiscRecorder2 FindRecorder(string root)
        {
            if (string.IsNullOrEmpty(root))
            {
                return null;
            }

            string target = root.TrimEnd('\\') + "\\";
            MsftDiscMaster2 discMaster = new MsftDiscMaster2();
            try
            {
                int count = discMaster.Count;
                for (int i = 0; i < count; i++)
                {
                    MsftDiscRecorder2 recorder = new MsftDiscRecorder2();
                    try
                    {
                        recorder.InitializeDiscRecorder(discMaster[i]);
                        object[] volumePaths = recorder.VolumePathNames;
                        if (volumePaths != null)
                        {
                            foreach (object path in volumePaths)
                            {
                                if (string.Equals(path as string, target, StringComparison.OrdinalIgnoreCase))
                                {
                                    return recorder;
                                }
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        // A drive that went away or cannot be opened is skipped.
                        LogHelper.WriteLog("CdDvdDriver", string.Format("FindRecorder, recorder {0}: 0x{1:X8}", i, ex.ErrorCode));
                    }
                    ReleaseComObject(recorder);
                }
            }
            finally
            {
                ReleaseComObject(discMaster);
            }

            return null;
        }

        /// <summary>
        /// Media that can be erased or overwritten, so a disc with data can still take the image.
        /// </summary>
        internal static bool IsRewritable(IMAPI_MEDIA_PHYSICAL_TYPE mediaType)
        {
            switch (mediaType)
            {
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDRAM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDRE:
                    return true;
                default:
                    return false;
            }
        }

        internal static void ReleaseComObject(object comObject)
        {
            try
            {
                if (comObject != null && Marshal.IsComObject(comObject))
                {
                    Marshal.ReleaseComObject(comObject);
                }
            }
            catch (Exception)
            {
                // Releasing is best effort; the runtime frees the object later anyway.
            }
        }
    }
}

#pragma warning disable 1591

namespace IMAPI2.Interop
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;

    #region Enums
        
        /// <summary>
        /// Determines the state of the write-protect setting for
        /// the recorded media.
        /// </summary>
        public enum IMAPI_MEDIA_WRITE_PROTECT_STATE
        {
            /// <summary>
            /// The recording device is write protected until power
            /// down.
            /// </summary>
            IMAPI_WRITEPROTECTED_UNTIL_POWERDOWN = 0x00000001,

            /// <summary>
            /// A physical feature on the recording device is enabled.
            /// </summary>
            IMAPI_WRITEPROTECTED_BY_CARTRIDGE = 0x00000002,

            /// <summary>
            /// The media is write protected.
            /// </summary>
            IMAPI_WRITEPROTECTED_BY_MEDIA_SPECIFIC_REASON = 0x00000004,

            /// <summary>
            /// The write-protect bits are on.
            /// </summary>
            IMAPI_WRITEPROTECTED_BY_SOFTWARE_WRITE_PROTECT = 0x00000008,

            /// <summary>
            /// The disc control blocks (content descriptors) are
            /// present on the media.
            /// </summary>
            IMAPI_WRITEPROTECTED_BY_DISC_CONTROL_BLOCK = 0x00000010,

            /// <summary>
            /// The physical media has a write-protection setting.
            /// </summary>
            IMAPI_WRITEPROTECTED_READ_ONLY_MEDIA = 0x00004000
        }

        /// <summary>
        /// Defines types of addresses used when reading tracks
        /// on media.
        /// </summary>
        public enum IMAPI_READ_TRACK_ADDRESS_TYPE
        {
            /// <summary>
            /// Logical block addressing mode.
            /// </summary>
            IMAPI_READ_TRACK_ADDRESS_TYPE_LBA = 0x00000000,

            /// <summary>
            /// Track addressing mode.
            /// </summary>
            IMAPI_READ_TRACK_ADDRESS_TYPE_TRACK = 0x00000001,

            /// <summary>
            /// Session addressing mode.
            /// </summary>
            IMAPI_READ_TRACK_ADDRESS_TYPE_SESSION = 0x00000002
        }

        /// <summary>
        /// Defines the data write actions that can occur during
        /// the write process.
        /// </summary>
        public enum IMAPI_FORMAT2_DATA_WRITE_ACTION
        {
            /// <summary>
            /// The media is being validated to determine if it is
            /// writable.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA = 0x00000000,

            /// <summary>
            /// The media is being formatted.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA = 0x00000001,

            /// <summary>
            /// The recording hardware is initializing.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE = 0x00000002,

            /// <summary>
            /// The recording hardware is calibrating.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER = 0x00000003,

            /// <summary>
            /// Data is being written.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA = 0x00000004,

            /// <summary>
            /// Media is finishing.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION = 0x00000005,

            /// <summary>
            /// Data write is complete.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED = 0x00000006,

            /// <summary>
            /// The data from the disc is being verified.
            /// </summary>
            IMAPI_FORMAT2_DATA_WRITE_ACTION_VERIFYING = 0x00000007
        }

        /// <summary>
        /// Defines vendor types for mode pages.
        /// </summary>
        public enum IMAPI_MODE_PAGE_REQUEST_TYPE
        {
            /// <summary>
            /// Current values.
            /// </summary>
            IMAPI_MODE_PAGE_REQUEST_TYPE_CURRENT_VALUES = 0x00000000,

            /// <summary>
            /// Changable values.
            /// </summary>
            IMAPI_MODE_PAGE_REQUEST_TYPE_CHANGABLE_VALUES = 0x00000001,

            /// <summary>
            /// Default values.
            /// </summary>
            IMAPI_MODE_PAGE_REQUEST_TYPE_DEFAULT_VALUES = 0x00000002,

            /// <summary>
            /// Saved values.
            /// </summary>
            IMAPI_MODE_PAGE_REQUEST_TYPE_SAVED_VALUES = 0x00000003
            }

        /// <summary>
        /// Physical type of the media in the recorder, with the imapi2.h values. MAX repeats the
        /// value of the last type, BDRE.
        /// </summary>
        public enum IMAPI_MEDIA_PHYSICAL_TYPE
        {
            IMAPI_MEDIA_TYPE_UNKNOWN = 0x00000000,
            IMAPI_MEDIA_TYPE_CDROM = 0x00000001,
            IMAPI_MEDIA_TYPE_CDR = 0x00000002,
            IMAPI_MEDIA_TYPE_CDRW = 0x00000003,
            IMAPI_MEDIA_TYPE_DVDROM = 0x00000004,
            IMAPI_MEDIA_TYPE_DVDRAM = 0x00000005,
            IMAPI_MEDIA_TYPE_DVDPLUSR = 0x00000006,
            IMAPI_MEDIA_TYPE_DVDPLUSRW = 0x00000007,
            IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER = 0x00000008,
            IMAPI_MEDIA_TYPE_DVDDASHR = 0x00000009,
            IMAPI_MEDIA_TYPE_DVDDASHRW = 0x0000000A,
            IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER = 0x0000000B,
            IMAPI_MEDIA_TYPE_DISK = 0x0000000C,
            IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER = 0x0000000D,
            IMAPI_MEDIA_TYPE_HDDVDROM = 0x0000000E,
            IMAPI_MEDIA_TYPE_HDDVDR = 0x0000000F,
            IMAPI_MEDIA_TYPE_HDDVDRAM = 0x00000010,
            IMAPI_MEDIA_TYPE_BDROM = 0x00000011,
            IMAPI_MEDIA_TYPE_BDR = 0x00000012,
            IMAPI_MEDIA_TYPE_BDRE = 0x00000013,
            IMAPI_MEDIA_TYPE_MAX = 0x00000013
        }

        /// <summary>
        /// State of the media as the data writer sees it (imapi2.h). Several bits can be set at
        /// once.
        /// </summary>
        [Flags]
        public enum IMAPI_FORMAT2_DATA_MEDIA_STATE
        {
            IMAPI_FORMAT2_DATA_MEDIA_STATE_UNKNOWN = 0x00000000,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_INFORMATIONAL_MASK = 0x0000000F,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_UNSUPPORTED_MASK = 0x0000FC00,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_OVERWRITE_ONLY = 0x00000001,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_RANDOMLY_WRITABLE = 0x00000001,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_BLANK = 0x00000002,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_APPENDABLE = 0x00000004,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_FINAL_SESSION = 0x00000008,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_DAMAGED = 0x00000400,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_ERASE_REQUIRED = 0x00000800,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_NON_EMPTY_SESSION = 0x00001000,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_WRITE_PROTECTED = 0x00002000,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_FINALIZED = 0x00004000,
            IMAPI_FORMAT2_DATA_MEDIA_STATE_UNSUPPORTED_MEDIA = 0x00008000
        }

        /// <summary>
        /// File systems a file-system image can hold (imapi2fs.h). The values combine as flags.
        /// </summary>
        [Flags]
        public enum FsiFileSystems
        {
            FsiFileSystemNone = 0x00000000,
            FsiFileSystemISO9660 = 0x00000001,
            FsiFileSystemJoliet = 0x00000002,
            FsiFileSystemUDF = 0x00000004,
            FsiFileSystemUnknown = 0x40000000
        }

        /// <summary>
        /// El Torito emulation of a boot image (imapi2fs.h). The values are the media types of the
        /// boot catalog entry.
        /// </summary>
        public enum EmulationType
        {
            EmulationNone = 0x00000000,
            Emulation12MFloppy = 0x00000001,
            Emulation144MFloppy = 0x00000002,
            Emulation288MFloppy = 0x00000003,
            EmulationHardDisk = 0x00000004
        }

        #endregion Enums

        #region Progress Item Interfaces and Classes

            /// <summary>
            /// This is a dual, dispatchable COM interface, so callers can bind by vtable slot or by
            /// DispId. Keep the member order and the DispIds exactly as declared.
            /// </summary>
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2C941FD5-975B-59BE-A960-9A2A262853A5")]
        public interface IProgressItem
        {
            /// <summary>
            /// The DispIds must match the IMAPI2 type library. The description comes back as a COM
            /// BSTR.
            /// </summary>
            [DispId(1)]
            string Description { [return: MarshalAs(UnmanagedType.BStr)] get; }
            /// <summary>
            /// Block numbers are unsigned 32-bit values on the COM side, so keep them as uint.
            /// </summary>
            [DispId(2)]
            uint FirstBlock { get; }
            [DispId(3)]
            uint LastBlock { get; }
            [DispId(4)]
            uint BlockCount { get; }
        }

            /// <summary>
            /// The same rules apply as for IProgressItem: the Guid, the member order and the
            /// DispIds are fixed by the COM definition.
            /// </summary>
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2C941FD7-975B-59BE-A960-9A2A262853A5")]
        public interface IProgressItems
        {
            /// <summary>
            /// DispId -4 is the standard COM new-enumerator id, which lets the runtime expose this
            /// collection to foreach. The restricted and hidden flags keep it out of normal type
            /// browsing.
            /// </summary>
            [TypeLibFunc((short) (TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)), DispId(-4)]
            IEnumerator GetEnumerator();
            /// <summary>
            /// DispId 0 makes the indexer the default member for late-bound callers.
            /// </summary>
            [DispId(0)]
            IProgressItem this[int Index] { get; }
            [DispId(1)]
            int Count { get; }
            [DispId(2)]
            IProgressItem ProgressItemFromBlock([In] uint block);
            /// <summary>
            /// The description is passed in as a BSTR, the same form the items report it in.
            /// </summary>
            [DispId(3)]
            IProgressItem ProgressItemFromDescription([In, MarshalAs(UnmanagedType.BStr)] string Description);
            /// <summary>
            /// DispId 4 continues the numbering after ProgressItemFromDescription, so it must stay
            /// unique within this interface.
            /// </summary>
            [DispId(4)]
            IEnumProgressItems EnumProgressItems { get; }
        }

            /// <summary>
            /// A plain IUnknown enumerator, so it has no DispIds; only the vtable order counts.
            /// </summary>
            [ComImport]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            [Guid("2C941FD6-975B-59BE-A960-9A2A262853A5")]
        public interface IEnumProgressItems
        {
            void Next([In] uint celt, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IProgressItem[] rgelt, out uint pceltFetched);
            void Skip([In] uint celt);
            void Reset();
            void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumProgressItems ppEnum);
        }

        /// <summary>
        /// Defines the platform type for the image.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "This enum is part of the IMAPI2 interop.")]
        public enum PlatformId
        {
            /// <summary>
            /// Intel x86 platform.
            /// </summary>
            PlatformX86 = 0x00000000,

            /// <summary>
            /// PowerPC platform.
            /// </summary>
            PlatformPowerPC = 0x00000001,

            /// <summary>
            /// Macintosh platform.
            /// </summary>
            PlatformMac = 0x00000002
        }

        #endregion IMAPI Progress Item Interfaces and Classes

        #region Disc Master, Recorder and Data Writer

            /// <summary>
            /// Dual interface: calls go through the vtable, so the members are declared in the
            /// imapi2.h order up to the last one used. Count and the indexer list the unique ids of
            /// the optical drives.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("27354130-7F64-5B0F-8F00-5D77AFBE261E")]
        public interface IDiscMaster2
        {
            [TypeLibFunc((short) (TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)), DispId(-4)]
            IEnumerator GetEnumerator();
            [DispId(0)]
            string this[int index] { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(1)]
            int Count { get; }
        }

            [ComImport]
            [Guid("27354130-7F64-5B0F-8F00-5D77AFBE261E")]
            [CoClass(typeof(MsftDiscMaster2Class))]
        public interface MsftDiscMaster2 : IDiscMaster2
        {
        }

            [ComImport]
            [Guid("2735412E-7F64-5B0F-8F00-5D77AFBE261E")]
            [TypeLibType(TypeLibTypeFlags.FCanCreate)]
            [ClassInterface(ClassInterfaceType.None)]
        public class MsftDiscMaster2Class
        {
        }

            /// <summary>
            /// One optical drive. Declared in vtable order up to VolumePathNames, which gives the
            /// mount points of the drive such as "E:\".
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("27354133-7F64-5B0F-8F00-5D77AFBE261E")]
        public interface IDiscRecorder2
        {
            [DispId(0x100)]
            void EjectMedia();
            [DispId(0x101)]
            void CloseTray();
            [DispId(0x102)]
            void AcquireExclusiveAccess([In] bool force, [In, MarshalAs(UnmanagedType.BStr)] string clientName);
            [DispId(0x103)]
            void ReleaseExclusiveAccess();
            [DispId(0x104)]
            void DisableMcn();
            [DispId(0x105)]
            void EnableMcn();
            [DispId(0x106)]
            void InitializeDiscRecorder([In, MarshalAs(UnmanagedType.BStr)] string recorderUniqueId);
            [DispId(0)]
            string ActiveDiscRecorder { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x201)]
            string VendorId { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x202)]
            string ProductId { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x203)]
            string ProductRevision { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x204)]
            string VolumeName { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x205)]
            object[] VolumePathNames { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
        }

            [ComImport]
            [Guid("27354133-7F64-5B0F-8F00-5D77AFBE261E")]
            [CoClass(typeof(MsftDiscRecorder2Class))]
        public interface MsftDiscRecorder2 : IDiscRecorder2
        {
        }

            [ComImport]
            [Guid("2735412D-7F64-5B0F-8F00-5D77AFBE261E")]
            [TypeLibType(TypeLibTypeFlags.FCanCreate)]
            [ClassInterface(ClassInterfaceType.None)]
        public class MsftDiscRecorder2Class
        {
        }

            /// <summary>
            /// The data writer. The five IDiscFormat2 members come first, then the IDiscFormat2Data
            /// ones, all in vtable order up to CancelWrite. Where imapi2.h puts the put accessor
            /// before the get accessor, the property declares set before get, and the compiler
            /// keeps that order.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("27354153-9F64-5B0F-8F00-5D77AFBE261E")]
        public interface IDiscFormat2Data
        {
            [DispId(0x800)]
            bool IsRecorderSupported([In, MarshalAs(UnmanagedType.Interface)] IDiscRecorder2 recorder);
            [DispId(0x801)]
            bool IsCurrentMediaSupported([In, MarshalAs(UnmanagedType.Interface)] IDiscRecorder2 recorder);
            [DispId(0x700)]
            bool MediaPhysicallyBlank { get; }
            [DispId(0x701)]
            bool MediaHeuristicallyBlank { get; }
            [DispId(0x702)]
            object[] SupportedMediaTypes { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(0x100)]
            IDiscRecorder2 Recorder { [param: In, MarshalAs(UnmanagedType.Interface)] set; [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x101)]
            bool BufferUnderrunFreeDisabled { set; get; }
            [DispId(0x104)]
            bool PostgapAlreadyInImage { set; get; }
            [DispId(0x106)]
            IMAPI_FORMAT2_DATA_MEDIA_STATE CurrentMediaStatus { get; }
            [DispId(0x107)]
            IMAPI_MEDIA_WRITE_PROTECT_STATE WriteProtectStatus { get; }
            [DispId(0x108)]
            int TotalSectorsOnMedia { get; }
            [DispId(0x109)]
            int FreeSectorsOnMedia { get; }
            [DispId(0x10A)]
            int NextWritableAddress { get; }
            [DispId(0x10B)]
            int StartAddressOfPreviousSession { get; }
            [DispId(0x10C)]
            int LastWrittenAddressOfPreviousSession { get; }
            [DispId(0x10D)]
            bool ForceMediaToBeClosed { set; get; }
            [DispId(0x10E)]
            bool DisableConsumerDvdCompatibilityMode { set; get; }
            [DispId(0x10F)]
            IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; }
            [DispId(0x110)]
            string ClientName { [param: In, MarshalAs(UnmanagedType.BStr)] set; [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x111)]
            int RequestedWriteSpeed { get; }
            [DispId(0x112)]
            bool RequestedRotationTypeIsPureCAV { get; }
            /// <summary>
            /// In sectors (2048 bytes) per second.
            /// </summary>
            [DispId(0x113)]
            int CurrentWriteSpeed { get; }
            [DispId(0x114)]
            bool CurrentRotationTypeIsPureCAV { get; }
            [DispId(0x115)]
            object[] SupportedWriteSpeeds { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(0x116)]
            object[] SupportedWriteSpeedDescriptors { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(0x117)]
            bool ForceOverwrite { set; get; }
            [DispId(0x118)]
            object[] MultisessionInterfaces { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(0x200)]
            void Write([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream data);
            [DispId(0x201)]
            void CancelWrite();
        }

            [ComImport]
            [Guid("27354153-9F64-5B0F-8F00-5D77AFBE261E")]
            [CoClass(typeof(MsftDiscFormat2DataClass))]
        public interface MsftDiscFormat2Data : IDiscFormat2Data
        {
        }

            [ComImport]
            [Guid("2735412A-7F64-5B0F-8F00-5D77AFBE261E")]
            [TypeLibType(TypeLibTypeFlags.FCanCreate)]
            [ClassInterface(ClassInterfaceType.None)]
        public class MsftDiscFormat2DataClass
        {
        }

            /// <summary>
            /// Source interface of the data writer. It is a pure dispinterface: the writer calls
            /// Update through IDispatch with DispId 0x200, so a sink only has to implement it.
            /// </summary>
            [ComImport]
            [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
            [TypeLibType(TypeLibTypeFlags.FNonExtensible)]
            [Guid("2735413C-7F64-5B0F-8F00-5D77AFBE261E")]
        public interface DDiscFormat2DataEvents
        {
            [DispId(0x200)]
            void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
        }

            /// <summary>
            /// The progress argument of Update. The seven IWriteEngine2EventArgs members come first,
            /// in vtable order, then the ones of this interface.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2735413D-7F64-5B0F-8F00-5D77AFBE261E")]
        public interface IDiscFormat2DataEventArgs
        {
            [DispId(0x100)]
            int StartLba { get; }
            [DispId(0x101)]
            int SectorCount { get; }
            [DispId(0x102)]
            int LastReadLba { get; }
            [DispId(0x103)]
            int LastWrittenLba { get; }
            [DispId(0x106)]
            int TotalSystemBuffer { get; }
            [DispId(0x107)]
            int UsedSystemBuffer { get; }
            [DispId(0x108)]
            int FreeSystemBuffer { get; }
            [DispId(0x300)]
            int ElapsedTime { get; }
            [DispId(0x301)]
            int RemainingTime { get; }
            [DispId(0x302)]
            int TotalTime { get; }
            [DispId(0x303)]
            IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
        }

            /// <summary>
            /// Blanks rewritable media. IDiscFormat2 members first, then the erase ones, in vtable
            /// order up to EraseMedia.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("27354156-8F64-5B0F-8F00-5D77AFBE261E")]
        public interface IDiscFormat2Erase
        {
            [DispId(0x800)]
            bool IsRecorderSupported([In, MarshalAs(UnmanagedType.Interface)] IDiscRecorder2 recorder);
            [DispId(0x801)]
            bool IsCurrentMediaSupported([In, MarshalAs(UnmanagedType.Interface)] IDiscRecorder2 recorder);
            [DispId(0x700)]
            bool MediaPhysicallyBlank { get; }
            [DispId(0x701)]
            bool MediaHeuristicallyBlank { get; }
            [DispId(0x702)]
            object[] SupportedMediaTypes { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(0x100)]
            IDiscRecorder2 Recorder { [param: In, MarshalAs(UnmanagedType.Interface)] set; [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(0x101)]
            bool FullErase { set; get; }
            [DispId(0x102)]
            IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; }
            [DispId(0x103)]
            string ClientName { [param: In, MarshalAs(UnmanagedType.BStr)] set; [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(0x201)]
            void EraseMedia();
        }

            [ComImport]
            [Guid("27354156-8F64-5B0F-8F00-5D77AFBE261E")]
            [CoClass(typeof(MsftDiscFormat2EraseClass))]
        public interface MsftDiscFormat2Erase : IDiscFormat2Erase
        {
        }

            [ComImport]
            [Guid("2735412B-7F64-5B0F-8F00-5D77AFBE261E")]
            [TypeLibType(TypeLibTypeFlags.FCanCreate)]
            [ClassInterface(ClassInterfaceType.None)]
        public class MsftDiscFormat2EraseClass
        {
        }

        #endregion Disc Master, Recorder and Data Writer

        #region File System Image

            /// <summary>
            /// El Torito boot entry of a file-system image (imapi2fs.h). Emulation has to be set
            /// before AssignBootImage, which reads the image size from the stream.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2C941FD4-975B-59BE-A960-9A2A262853A5")]
        public interface IBootOptions
        {
            [DispId(1)]
            System.Runtime.InteropServices.ComTypes.IStream BootImage { [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(2)]
            string Manufacturer { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(3)]
            PlatformId PlatformId { get; set; }
            [DispId(4)]
            EmulationType Emulation { get; set; }
            [DispId(5)]
            uint ImageSize { get; }
            [DispId(20)]
            void AssignBootImage([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream newVal);
        }

            [ComImport]
            [Guid("2C941FD4-975B-59BE-A960-9A2A262853A5")]
            [CoClass(typeof(BootOptionsClass))]
        public interface BootOptions : IBootOptions
        {
        }

            [ComImport]
            [Guid("2C941FCE-975B-59BE-A960-9A2A262853A5")]
            [TypeLibType(TypeLibTypeFlags.FCanCreate)]
            [ClassInterface(ClassInterfaceType.None)]
        public class BootOptionsClass
        {
        }

            /// <summary>
            /// A directory of the image. The eight IFsiItem members come first, then the directory
            /// ones, in vtable order up to AddTree. Item and EnumFsiItems are never called, so
            /// their interface results are left untyped.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2C941FDC-975B-59BE-A960-9A2A262853A5")]
        public interface IFsiDirectoryItem
        {
            [DispId(11)]
            string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(12)]
            string FullPath { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(13)]
            DateTime CreationTime { get; set; }
            [DispId(14)]
            DateTime LastAccessedTime { get; set; }
            [DispId(15)]
            DateTime LastModifiedTime { get; set; }
            [DispId(16)]
            bool IsHidden { get; set; }
            [DispId(17)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string FileSystemName([In] FsiFileSystems fileSystem);
            [DispId(18)]
            [return: MarshalAs(UnmanagedType.BStr)]
            string FileSystemPath([In] FsiFileSystems fileSystem);
            [TypeLibFunc((short) (TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)), DispId(-4)]
            IEnumerator GetEnumerator();
            [DispId(0)]
            object this[[In, MarshalAs(UnmanagedType.BStr)] string path] { [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(1)]
            int Count { get; }
            [DispId(2)]
            object EnumFsiItems { [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(30)]
            void AddDirectory([In, MarshalAs(UnmanagedType.BStr)] string path);
            [DispId(31)]
            void AddFile([In, MarshalAs(UnmanagedType.BStr)] string path, [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream fileData);
            [DispId(32)]
            void AddTree([In, MarshalAs(UnmanagedType.BStr)] string sourceDirectory, [In] bool includeBaseDirectory);
        }

            /// <summary>
            /// The built image. ImageStream is the first member, so it is the only one declared.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2C941FD8-975B-59BE-A960-9A2A262853A5")]
        public interface IFileSystemImageResult
        {
            [DispId(1)]
            System.Runtime.InteropServices.ComTypes.IStream ImageStream { [return: MarshalAs(UnmanagedType.Interface)] get; }
        }

            /// <summary>
            /// Builds a file-system image. Declared in vtable order up to CreateResultImage; note
            /// that UDFRevision and ISO9660InterchangeLevel have their put accessor first.
            /// </summary>
            [ComImport]
            [TypeLibType((short) (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable))]
            [Guid("2C941FE1-975B-59BE-A960-9A2A262853A5")]
        public interface IFileSystemImage
        {
            [DispId(0)]
            IFsiDirectoryItem Root { [return: MarshalAs(UnmanagedType.Interface)] get; }
            [DispId(1)]
            int SessionStartBlock { get; set; }
            [DispId(2)]
            int FreeMediaBlocks { get; set; }
            [DispId(36)]
            void SetMaxMediaBlocksFromDevice([In, MarshalAs(UnmanagedType.Interface)] IDiscRecorder2 discRecorder);
            [DispId(3)]
            int UsedBlocks { get; }
            [DispId(4)]
            string VolumeName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(5)]
            string ImportedVolumeName { [return: MarshalAs(UnmanagedType.BStr)] get; }
            [DispId(6)]
            IBootOptions BootImageOptions { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
            [DispId(7)]
            int FileCount { get; }
            [DispId(8)]
            int DirectoryCount { get; }
            [DispId(9)]
            string WorkingDirectory { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
            [DispId(10)]
            int ChangePoint { get; }
            [DispId(11)]
            bool StrictFileSystemCompliance { get; set; }
            [DispId(12)]
            bool UseRestrictedCharacterSet { get; set; }
            [DispId(13)]
            FsiFileSystems FileSystemsToCreate { get; set; }
            [DispId(14)]
            FsiFileSystems FileSystemsSupported { get; }
            [DispId(37)]
            int UDFRevision { set; get; }
            [DispId(31)]
            object[] UDFRevisionsSupported { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(32)]
            void ChooseImageDefaults([In, MarshalAs(UnmanagedType.Interface)] IDiscRecorder2 discRecorder);
            [DispId(33)]
            void ChooseImageDefaultsForMediaType([In] IMAPI_MEDIA_PHYSICAL_TYPE value);
            [DispId(34)]
            int ISO9660InterchangeLevel { set; get; }
            [DispId(38)]
            object[] ISO9660InterchangeLevelsSupported { [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] get; }
            [DispId(15)]
            [return: MarshalAs(UnmanagedType.Interface)]
            IFileSystemImageResult CreateResultImage();
        }

            [ComImport]
            [Guid("2C941FE1-975B-59BE-A960-9A2A262853A5")]
            [CoClass(typeof(MsftFileSystemImageClass))]
        public interface MsftFileSystemImage : IFileSystemImage
        {
        }

            [ComImport]
            [Guid("2C941FC5-975B-59BE-A960-9A2A262853A5")]
            [TypeLibType(TypeLibTypeFlags.FCanCreate)]
            [ClassInterface(ClassInterfaceType.None)]
        public class MsftFileSystemImageClass
        {
        }

        #endregion File System Image
    }
    #pragma warning restore 1591

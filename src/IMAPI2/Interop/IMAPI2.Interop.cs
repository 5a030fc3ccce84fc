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
    }
    #pragma warning restore 1591

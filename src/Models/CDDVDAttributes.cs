using IMAPI2.Interop;

namespace GarlaRel.Models
{
    /// <summary>
    /// What CdDvdDriver read about the disc in an optical drive. Everything stays at its default
    /// (no media, not ready, size 0) when it could not be read.
    /// </summary>
    public class CDDVDAttributes
    {
        /// <summary>
        /// A disc is in the drive.
        /// </summary>
        public bool HasMedia { get; set; }

        /// <summary>
        /// The disc can take a new bootable image: the data writer supports it and it is blank
        /// or rewritable.
        /// </summary>
        public bool IsReady { get; set; }

        public IMAPI_MEDIA_WRITE_PROTECT_STATE WriteProtectState { get; set; }

        public IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; set; }

        /// <summary>
        /// Bytes the burn can use: the free space of a blank disc, the whole capacity of a
        /// rewritable disc that will be erased or overwritten. 0 when unknown.
        /// </summary>
        public long CurrentMediaSize { get; set; }
    }
}

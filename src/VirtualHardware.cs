namespace Dravario.VOS
{
    public enum VirtualDiskState
    {
        UNUSED,
        MOUNT
    }

    public enum VirtualDriverType
    {
        DISK,
        REMOVABLE,
        CDROM
    }

    public enum VirtualImageFileType
    {
        ISO_FOR_ADD,
        ISO_FOR_AWAY,
        IMA,
        BND_AND_CUE,
        NRIMG,
        CCDIMG
    }

    /// <summary>
    /// One drive of a VE, as the caller sets it up: the image behind it, the ImDisk unit it is
    /// mounted on, and the letter that stands in for its source drive.
    /// </summary>
    public class VirtualHardware
    {
        public VirtualDiskState DiskState { get; set; }
        public VirtualDriverType DriverType { get; set; }
        public VirtualImageFileType ImageFileType { get; set; }
        public bool IsFullPath { get; set; }
        public int UnitNumber { get; set; }
        public string ReplaceDriverLetter { get; set; }
        public string Path { get; set; }
        public string DriverLetter { get; set; }
    }
}

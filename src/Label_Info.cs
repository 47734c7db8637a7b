namespace Dravario.Win32
{
    /// <summary>Win32's drive types, with Win32's numbers.</summary>
    public enum DRIVE_TYPE
    {
        DRIVE_REMOVABLE = 2,
        DRIVE_FIXED = 3,
        DRIVE_REMOTE = 4,
        DRIVE_CDROM = 5
    }

    /// <summary>A host drive's volume label and type.</summary>
    public class Label_Info
    {
        public string Label { get; set; }
        public DRIVE_TYPE DriveType { get; set; }
    }
}

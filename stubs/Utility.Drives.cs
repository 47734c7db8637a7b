// Stand-in for Windows' drive letters: this machine has mount points, not lettered drives, so
// its ready drives are lettered C, D, ... in the order DriveInfo gives them, each labelled with
// the last part of its mount point ("" for "/").
using System.Collections.Generic;
using System.IO;

namespace Dravario.Win32
{
    public static partial class Utility
    {
        public static void GetLogicalDrivesInfo(ref Dictionary<string, Label_Info> drives)
        {
            char letter = 'C';
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (!drive.IsReady)
                    continue;
                Label_Info info = new Label_Info();
                info.Label = Path.GetFileName(drive.Name.TrimEnd('/'));
                info.DriveType = (DRIVE_TYPE)(int)drive.DriveType;
                drives[letter.ToString()] = info;
                letter++;
            }
        }
    }
}

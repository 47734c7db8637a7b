using System.Diagnostics;
using System.IO;
using System.Text;
using DravaRio.Logging;

namespace Dravario.Win32
{
    /// <summary>
    /// Process, session and folder helpers. The list of the host's drives is in stubs/, since it
    /// stands in for Windows' drive letters.
    /// </summary>
    public static partial class Utility
    {
        public static Process CreateProcess(string file, string args, string workDir, bool hide)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.WorkingDirectory = workDir;
            info.UseShellExecute = false;
            info.CreateNoWindow = hide;
            return Process.Start(info);
        }

        public static void LogProcessId(int processId)
        {
            new Logger().DebugFormat("Started process id {0}", processId);
        }

        /// <summary>True when this process runs in session 0, where services run.</summary>
        public static bool CheckTheWTS()
        {
            return Process.GetCurrentProcess().SessionId == 0;
        }

        /// <summary>
        /// Gives a VE's drive folder the drive's icon through the folder's desktop.ini: the icon
        /// at iconIndex in iconFile, and the host folder it stands for as its tip. Windows reads
        /// desktop.ini only in a system folder, and hides the file itself.
        /// </summary>
        public static void ChangeDriverICON(string folder, string hostFolder, string iconFile, int iconIndex)
        {
            string ini = Path.Combine(folder, "desktop.ini");
            File.WriteAllText(ini, string.Format("[.ShellClassInfo]\r\nIconFile={0}\r\nIconIndex={1}\r\nInfoTip={2}\r\n",
                                                 iconFile, iconIndex, hostFolder), Encoding.Unicode);
            File.SetAttributes(ini, FileAttributes.Hidden | FileAttributes.System);
            File.SetAttributes(folder, File.GetAttributes(folder) | FileAttributes.System);
        }
    }
}

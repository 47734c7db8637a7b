// Stand-in for Windows desktops: this machine has one desktop, so Create and Close only hand out
// and take back a handle, and every command line starts with System.Diagnostics.Process on the
// one desktop there is. Windows' window flags have nothing to choose here and are not read.
using System;
using System.Diagnostics;
using System.Threading;

namespace Dravario.Win32
{
    public static class DesktopManager
    {
        private static int _LastDesktop;

        public static IntPtr Create(string name)
        {
            return new IntPtr(Interlocked.Increment(ref _LastDesktop));
        }

        public static void Close(IntPtr desktop)
        {
        }

        public static Process CreateProcess(string cmdLine, string desktop)
        {
            return CreateProcess(cmdLine, desktop, null, false, false);
        }

        public static Process CreateProcess(string cmdLine, string desktop, bool hide)
        {
            return CreateProcess(cmdLine, desktop, null, hide, false);
        }

        public static Process CreateProcess(string cmdLine, string desktop, string workDir, bool hide)
        {
            return CreateProcess(cmdLine, desktop, workDir, hide, false);
        }

        /// <summary>
        /// Starts a command line: a quoted or bare program, then its arguments. A null working
        /// folder means the current one.
        /// </summary>
        public static Process CreateProcess(string cmdLine, string desktop, string workDir, bool hide, bool breakAway)
        {
            string program = cmdLine.TrimStart();
            string args = string.Empty;
            int end = program.StartsWith("\"") ? program.IndexOf('"', 1) : program.IndexOf(' ');
            if (end > 0)
            {
                args = program.Substring(end + 1).Trim();
                program = program.Substring(0, end);
            }
            // Mono splits the arguments by the shell's rules, where a backslash escapes the next
            // character; doubled, each reaches the program as Windows hands it on.
            ProcessStartInfo info = new ProcessStartInfo(program.Trim('"'), args.Replace("\\", "\\\\"));
            info.UseShellExecute = false;
            info.WorkingDirectory = workDir ?? System.Environment.CurrentDirectory;
            return Process.Start(info);
        }

        public static int CreateProcessGetExitCode(string cmdLine, string desktop, string workDir, bool hide)
        {
            using (Process process = CreateProcess(cmdLine, desktop, workDir, hide))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

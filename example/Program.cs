/*
 * Starts a VE in the one folder named on the command line, runs a program inside it and closes it
 * again. A single new GUID names the VE's job, its registry node and its VEGuid, and the same
 * VERuntimeInfo is read by every later VosManager call. RunVOS comes first, then RunProcess in
 * that VE by job and desktop name, and closing goes by the desktop name alone.
 */
using System;
using System.IO;
using DravaRio;
using Dravario.VOS;

namespace Dravario.Example
{
    /// <summary>
    /// Starts the VE in the folder named on the command line, runs a program in it and closes it.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Anything but exactly one argument prints the usage and exits with 1.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <VE folder>");
                return 1;
            }
            // Making the path absolute here makes every path built from it below absolute too.
            string vePath = Path.GetFullPath(args[0]);
            string dataPath = Path.Combine(vePath, "Data");
            // CreateDirectory does nothing when the folder exists, so a VE folder can be reused.
            Directory.CreateDirectory(dataPath);
            Directory.CreateDirectory(Path.Combine(vePath, "S", "WINDOWS"));

            // The "N" format gives 32 hex digits without hyphens, so both names are single words.
            Guid veGuid = Guid.NewGuid();
            VERuntimeInfo info = new VERuntimeInfo("DravaRioJob_" + veGuid.ToString("N"));
            info.VEGuid = veGuid;
            info.AbsolutePath = vePath;
            info.DesktopName = "DravaRioDesk";
            info.VEDataPath = dataPath;
            info.Node = new VENode("DravaRio_" + veGuid.ToString("N"));

            Console.WriteLine("Starting the VE in " + vePath);
            VosManager.RunVOS(info, true);

            Console.WriteLine("Listing the VE's host folder from inside the VE");
            // The arguments are the job, the data folder, the desktop, the program, its arguments
            // and the working folder, in that order.
            VosManager.RunProcess(info.GetJobName(), dataPath, info.DesktopName,
                                  "/bin/ls", Path.Combine(vePath, "S", "host"), vePath);
            // The listing runs in its own process, so the pause gives its output time to appear
            // before the VE is closed.
            System.Threading.Thread.Sleep(1000);

            Console.WriteLine("Closing the VE");
            VosManager.RunVoscfginfo_CloseVE(info.DesktopName);
            return 0;
        }
    }
}

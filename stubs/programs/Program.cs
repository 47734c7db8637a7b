// The stand-ins for the programs that the library starts from the install's vos and bin folders,
// which this machine lacks. One program serves them all: the name it was started under picks the
// stand-in, and each reports on standard output what it did with what its caller handed it.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Dravario.Win32;

namespace Dravario.StandIns
{
    static class Program
    {
        static int Main(string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            switch (name)
            {
                case "VosLoader":
                    return VosLoader.Run(args);
                case "VosLocalPro":
                    return VosLocalPro.Run(args);
                case "voscfginfo":
                    return Voscfginfo.Run(args);
                case "RunProcess":
                    return RunProcess.Run();
                case "MakeLink":
                    return MakeLink.Run(args);
                case "DravarioUI":
                    return DravarioUI.Run(args);
                default:
                    Console.Error.WriteLine("{0}: no program stands in under this name", name);
                    return 1;
            }
        }

        /// <summary>The arguments, joined into one command line again.</summary>
        public static string CommandLine(string[] args)
        {
            return string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
        }

        /// <summary>
        /// Starts a command line and reports it; a program that this machine lacks, such as a
        /// Windows one, is reported and not started, and gives null.
        /// </summary>
        public static Process Start(string who, string cmdLine, string workDir)
        {
            try
            {
                Process process = DesktopManager.CreateProcess(cmdLine, "Default", workDir, false);
                Console.WriteLine("{0}: started {1} as process {2}", who, cmdLine, process.Id);
                return process;
            }
            catch (Win32Exception ex)
            {
                Console.WriteLine("{0}: cannot start {1} on this machine: {2}", who, cmdLine, ex.Message);
                return null;
            }
        }
    }
}

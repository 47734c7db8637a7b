// Stand-in for bin/RunProcess.exe, which runs a command that the RunProcess variable hands it as
// "command;flag;working folder;flag". The first flag is true or false (hide the window, which
// this machine does not choose) or Explorer, which shows the folder that the command names: here
// its entries are listed. The last flag is true only for MakeLink.
using System;
using System.IO;

namespace Dravario.StandIns
{
    static class RunProcess
    {
        public static int Run()
        {
            string[] fields = (Environment.GetEnvironmentVariable("RunProcess") ?? string.Empty).Split(';');
            if (fields.Length < 4)
            {
                Console.WriteLine("RunProcess: RunProcess does not hold command;flag;working folder;flag");
                return 1;
            }
            if (fields[1] == "Explorer")
            {
                Console.WriteLine("RunProcess: showing the folder {0}", fields[0]);
                foreach (string entry in Directory.GetFileSystemEntries(fields[0]))
                    Console.WriteLine("RunProcess:   {0}", Path.GetFileName(entry));
                return 0;
            }
            return Program.Start("RunProcess", fields[0], fields[2]) == null ? 1 : 0;
        }
    }
}

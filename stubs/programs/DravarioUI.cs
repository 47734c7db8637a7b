// Stand-in for bin/DravarioUI.exe, the program's window on a VE's desktop, which this machine
// does not show: this one reports that it was started and for which program.
using System;

namespace Dravario.StandIns
{
    static class DravarioUI
    {
        public static int Run(string[] args)
        {
            Console.WriteLine("DravarioUI: started for {0} in {1}", Program.CommandLine(args), Environment.CurrentDirectory);
            return 0;
        }
    }
}

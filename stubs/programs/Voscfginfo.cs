// Stand-in for vos/voscfginfo.exe, which tells the VOS driver that a VE's desktop opens, closes or
// is switched to, and that the program closes. This one reports the request.
using System;

namespace Dravario.StandIns
{
    static class Voscfginfo
    {
        public static int Run(string[] args)
        {
            string request = args.Length > 0 ? args[0] : string.Empty;
            if (request == "-SwitchDesktop" && args.Length == 3)
                Console.WriteLine("voscfginfo: switch from desktop {0} to desktop {1}", args[1], args[2]);
            else if (request == "-InitRunVOS" && args.Length == 2)
                Console.WriteLine("voscfginfo: open the VE on desktop {0}", args[1]);
            else if (request == "-FreeExitVOS" && args.Length == 2)
                Console.WriteLine("voscfginfo: close the VE on desktop {0}", args[1]);
            else if (request == "-CloseDravaRio" && args.Length == 1)
                Console.WriteLine("voscfginfo: close the program");
            else
            {
                Console.WriteLine("voscfginfo: usage: -SwitchDesktop old new | -InitRunVOS desktop | -FreeExitVOS desktop | -CloseDravaRio");
                return 1;
            }
            return 0;
        }
    }
}

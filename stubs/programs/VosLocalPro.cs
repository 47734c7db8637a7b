// Stand-in for vos/VosLocalPro.exe, which starts a program outside any VE: this one starts the
// command line it was given on this machine.
namespace Dravario.StandIns
{
    static class VosLocalPro
    {
        public static int Run(string[] args)
        {
            return Program.Start("VosLocalPro", Program.CommandLine(args), null) == null ? 1 : 0;
        }
    }
}

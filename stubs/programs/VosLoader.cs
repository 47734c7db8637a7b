// Stand-in for vos/VosLoader.exe, which starts a program inside the VE that the VosVal variable
// names. This one reports the job, ini and junction file that VosVal gives it, starts the command
// line it was given on this machine, and exits with the started process's id (0 when it could
// not be started).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dravario.StandIns
{
    static class VosLoader
    {
        public static int Run(string[] args)
        {
            string vosVal = Environment.GetEnvironmentVariable("VosVal") ?? string.Empty;
            var values = vosVal.Split(';').Select(v => v.Split(new[] { '=' }, 2))
                               .Where(v => v.Length == 2).ToDictionary(v => v[0], v => v[1]);
            Console.WriteLine("VosLoader: job {0}, ini {1}, junctions {2}, user {3}",
                              Value(values, "VosJob"), Value(values, "VosIni"),
                              Value(values, "VosjncBin"), Value(values, "UserName"));
            Process process = Program.Start("VosLoader", Program.CommandLine(args), null);
            return process == null ? 0 : process.Id;
        }

        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : "(none)";
        }
    }
}

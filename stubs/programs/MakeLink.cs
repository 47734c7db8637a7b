// Stand-in for bin/MakeLink.exe, which makes links inside the VE: "links" "targets", each list
// joined by '/', or "\D" "link" to remove one. This one reports the links it is asked to make
// with their targets, or the link it is asked to remove. A target on this machine holds '/'
// itself, so the targets are split into no more parts than there are links: with one link its
// target is whole, and with more the pairing may be off.
using System;

namespace Dravario.StandIns
{
    static class MakeLink
    {
        public static int Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("MakeLink: usage: MakeLink \"links\" \"targets\" | MakeLink \\D \"link\"");
                return 1;
            }
            if (args[0] == @"\D")
            {
                Console.WriteLine("MakeLink: remove the link {0}", args[1]);
                return 0;
            }
            string[] links = args[0].Split('/');
            string[] targets = args[1].Split(new[] { '/' }, links.Length);
            for (int i = 0; i < links.Length; i++)
                Console.WriteLine("MakeLink: link {0} to {1}", links[i], i < targets.Length ? targets[i] : "(no target)");
            return 0;
        }
    }
}

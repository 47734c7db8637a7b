// Stand-in for Windows accounts: Mono has no WindowsIdentity.User, so the current user's SID is
// made up in the SID's form from this machine's name (the machine's part) and the user's name
// (the user's relative id).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dravario.Win32
{
    public static class VOS
    {
        public static string GetSID()
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] machine = md5.ComputeHash(Encoding.UTF8.GetBytes(System.Environment.MachineName));
                byte[] user = md5.ComputeHash(Encoding.UTF8.GetBytes(System.Environment.UserName));
                return string.Format("S-1-5-21-{0}-{1}-{2}-{3}",
                                     BitConverter.ToUInt32(machine, 0),
                                     BitConverter.ToUInt32(machine, 4),
                                     BitConverter.ToUInt32(machine, 8),
                                     1000 + BitConverter.ToUInt16(user, 0));
            }
        }
    }
}

// Stand-in for the product's protection, which is not part of this library. It answers the
// edition that is not vEnterprise, and it decodes no template: the templates are the product's
// protected resources, so every request to decrypt one is refused.
using System.IO;
using System.Security;

namespace Dravario.Security
{
    public enum VersionType
    {
        vStandard,
        vEnterprise
    }

    public class SecurityManager
    {
        private static readonly SecurityManager _UniqueInstance = new SecurityManager();

        public static SecurityManager UniqueInstance
        {
            get { return _UniqueInstance; }
        }

        public VersionType GetVersionType()
        {
            return VersionType.vStandard;
        }

        public Stream DecryptTemplate(string path)
        {
            throw new SecurityException("Refused to decrypt the template " + path + ": the product's protection is not part of this library.");
        }
    }
}

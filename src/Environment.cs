using System.Globalization;
using System.IO;
using System.Reflection;
using Dravario.Win32;

namespace Dravario.VOS
{
    /// <summary>
    /// What VOS needs to know of the machine and of the program that uses it. Inside this
    /// namespace the name wins over System.Environment, which is then named in full.
    /// </summary>
    public class Environment
    {
        private static readonly Environment _UniqueInstance = new Environment();

        public static Environment UniqueInstance
        {
            get { return _UniqueInstance; }
        }

        /// <summary>The language of the installed UI culture.</summary>
        public OSLANGUAGE OsLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.InstalledUICulture;
                switch (culture.Name)
                {
                    case "zh-CN":
                    case "zh-SG":
                        return OSLANGUAGE.CHS;
                    case "zh-TW":
                    case "zh-HK":
                    case "zh-MO":
                        return OSLANGUAGE.CHT;
                }
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "ja":
                        return OSLANGUAGE.JP;
                    case "en":
                        return OSLANGUAGE.USENG;
                    default:
                        return OSLANGUAGE.OTHER;
                }
            }
        }

        /// <summary>The file the program runs from.</summary>
        public string DravarioSource
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location; }
        }

        /// <summary>The root of the drive that holds the system, such as C:\.</summary>
        public string SysDriveLetter
        {
            get { return Path.GetPathRoot(System.Environment.SystemDirectory); }
        }
    }
}

using System.IO;

namespace Dravario.Win32
{
    public static class DravaRioDir
    {
        /// <summary>
        /// The install keeps its parts in folders side by side (bin, vos, config), and this
        /// library lives in bin, so each folder is found beside the library's own.
        /// </summary>
        public static string GetDravaRioDir(string name)
        {
            string libraryDir = Path.GetDirectoryName(typeof(DravaRioDir).Assembly.Location);
            return Path.Combine(Path.GetDirectoryName(libraryDir), name);
        }
    }
}

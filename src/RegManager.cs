using Microsoft.Win32;

namespace DravaRio.RegFilter
{
    public static class RegManager
    {
        /// <summary>Writes a string value, making the key below root where it is missing.</summary>
        public static void WriteValueToReg(RegistryKey root, string subKey, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}

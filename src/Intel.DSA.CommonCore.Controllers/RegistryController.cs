/*
 * Reads and writes single registry values in the default view of a hive, opening and disposing the
 * base key and subkey on every call. Reads return the caller's default when the key or value is
 * missing or has another type. Writes create the subkey path when needed.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers
{
    public class RegistryController
    {
        public void SetIntvalue(RegistryHive hive, string path, string name, int value)
        {
            SetValue(hive, path, name, value, RegistryValueKind.DWord);
        }

        public void SetStringValue(RegistryHive hive, string path, string name, string value)
        {
            SetValue(hive, path, name, value, RegistryValueKind.String);
        }

        public int GetIntValue(RegistryHive hive, string path, string name, int defaultValue)
        {
            // A DWORD reads back as int. A value stored as a string such as "1", or as a QWORD,
            // yields the default.
            return GetValue(hive, path, name) is int value ? value : defaultValue;
        }

        public string GetStringValue(RegistryHive hive, string path, string name, string defaultValue)
        {
            return GetValue(hive, path, name) as string ?? defaultValue;
        }

        public bool KeyExists(RegistryHive hive, string path)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(path))
            {
                return key != null;
            }
        }

        private static object GetValue(RegistryHive hive, string path, string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(path))
            {
                // A missing subkey gives null, which the typed getters turn into their default.
                return key?.GetValue(name);
            }
        }

        private static void SetValue(RegistryHive hive, string path, string name, object value, RegistryValueKind kind)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.CreateSubKey(path))
            {
                // CreateSubKey opens the key for writing if it exists; otherwise it creates every
                // missing level of the path.
                key.SetValue(name, value, kind);
            }
        }
    }
}

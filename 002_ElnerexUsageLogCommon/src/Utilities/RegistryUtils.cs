/*
 * Reads, writes and initializes registry values in HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE. Each
 * hive-specific method calls the matching general method with Registry.CurrentUser or
 * Registry.LocalMachine. Initialization reads first and writes the default only when nothing is
 * stored.
 */
namespace Elnerex.UsageLog.Common.Utilities
{
    using Microsoft.Win32;

    public static class RegistryUtils
    {
        public static object ReadHkcuRegistryValue(string keyName, string valueName)
        {
            return ReadRegistryValue(Registry.CurrentUser, keyName, valueName);
        }

        public static object ReadHklmRegistryValue(string keyName, string valueName)
        {
            return ReadRegistryValue(Registry.LocalMachine, keyName, valueName);
        }

        public static object ReadRegistryValue(RegistryKey hive, string keyName, string valueName)
        {
            object outputObj = null;
            // Opened read-only. A missing key or value gives null, and a present value keeps its
            // registry type, for example Int32 for a DWord.
            using (RegistryKey registryKey = hive.OpenSubKey(keyName))
            {
                if(registryKey != null)
                {
                    outputObj = registryKey.GetValue(valueName);
                }
            }
            return outputObj; 
        }

        public static bool WriteHkcuRegistryValue(string keyName, string valueName, object value, RegistryValueKind kind)
        {
            return WriteRegistryValue(Registry.CurrentUser, keyName, valueName, value, kind);
        }

        public static bool WriteHklmRegistryValue(string keyName, string valueName, object value, RegistryValueKind kind)
        {
            return WriteRegistryValue(Registry.LocalMachine, keyName, valueName, value, kind);
        }

        public static bool WriteRegistryValue(RegistryKey hive, string keyName, string valueName, object value, RegistryValueKind kind)
        {
            bool success = true;
            try
            {
                // CreateSubKey opens the key for writing, creating it and any missing parents
                // first.
                using (RegistryKey registryKey = hive.CreateSubKey(keyName))
                {
                    registryKey.SetValue(valueName, value, kind);
                }
            }
            catch
            {
                // Any failure, such as lacking rights to HKEY_LOCAL_MACHINE, is reported only
                // through the return value.
                success = false;
            }
            return success;
        }

        public static object InitializeHkcuRegistryValue(string keyName, string valueName, object defaultValue, RegistryValueKind kind)
        {
            return InitializeRegistryValue(Registry.CurrentUser, keyName, valueName, defaultValue, kind);
        }

        public static object InitializeHklmRegistryValue(string keyName, string valueName, object defaultValue, RegistryValueKind kind)
        {
            return InitializeRegistryValue(Registry.LocalMachine, keyName, valueName, defaultValue, kind);
        }

        public static object InitializeRegistryValue(RegistryKey hive, string keyName, string valueName, object defaultValue, RegistryValueKind kind)
        {
            object outputObj = defaultValue;
            object existingValue = ReadRegistryValue(hive, keyName, valueName);
            // Only a missing value counts as absent; a stored 0 or empty string is returned as it
            // is, so callers handle those cases themselves.
            if (existingValue == null)
            {
                // The default is returned even when this write fails, because WriteRegistryValue's
                // result is not checked.
                WriteRegistryValue(hive, keyName, valueName, defaultValue, kind);
            }
            else
            {
                outputObj = existingValue;
            }
            return outputObj;  
        }

    }
}

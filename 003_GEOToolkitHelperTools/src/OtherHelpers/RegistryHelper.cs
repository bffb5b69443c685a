/*
 * Checks, reads, writes and deletes keys under the current user's registry hive; each method
 * catches exceptions and reports failure through false or the default value instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace GEOToolkitHelperTools.OtherHelpers
{
    public static class RegistryHelper
    {
        public static bool CheckRegistry(string path)
        {
            try
            {
                using (RegistryKey rg = Registry.CurrentUser.OpenSubKey(path))
                {
                    // A non-null handle means the key exists; the using block closes it.
                    return rg != null;
                }
            }
            catch
            {
                return false;
            }

        }
        public static string ReadRegistry(string path, string key, string defaultValue)
        {
            try
            {
                using (RegistryKey rg = Registry.CurrentUser.OpenSubKey(path))
                {
                    // A missing key leaves rg null and a missing value makes GetValue return null;
                    // either throws here and the catch returns defaultValue.
                    string resValue = rg.GetValue(key).ToString();
                    if (string.IsNullOrEmpty(resValue))
                    {
                        return defaultValue;
                    }
                    return resValue;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }


        public static bool WriteRegistry(string path, string key, string value)
        {
            try
            {
                // CreateSubKey makes every missing key along the path; the returned handle is
                // closed and the key is reopened writable on the next line.
                Registry.CurrentUser.CreateSubKey(path).Close();
                // The second argument opens the key with write access, which SetValue needs.
                using (RegistryKey rg = Registry.CurrentUser.OpenSubKey(path, true))
                {
                    rg.SetValue(key, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DeleteRegistry(string path)
        {
            try
            {
                // DeleteSubKey throws for a missing key or one with subkeys, so both cases return
                // false.
                Registry.CurrentUser.DeleteSubKey(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

// A stand-in for ArcObjects, not the real library: component-category registration of GP function factories (recorded in the current user's registry).
using Microsoft.Win32;

namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>
    /// The "GP function factories" component category. Registering records the factory's key under
    /// HKCU\Software\GpToolStandIn\GPFunctionFactories\&lt;regKey&gt;; unregistering removes it.
    /// </summary>
    public static class GPFunctionFactories
    {
        public const string CategoryKey = @"Software\GpToolStandIn\GPFunctionFactories";

        public static void Register(string regKey)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CategoryKey + "\\" + Clean(regKey)))
            {
                key.SetValue(string.Empty, regKey ?? string.Empty);
            }
        }

        public static void Unregister(string regKey)
        {
            using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(CategoryKey, true))
            {
                if (parent != null) parent.DeleteSubKeyTree(Clean(regKey), false);
            }
        }

        /// <summary>A COM registration key looks like HKEY_CLASSES_ROOT\CLSID\{guid}: the last part names the entry.</summary>
        private static string Clean(string regKey)
        {
            string k = (regKey ?? string.Empty).TrimEnd('\\');
            int slash = k.LastIndexOf('\\');
            return slash >= 0 ? k.Substring(slash + 1) : k;
        }
    }
}

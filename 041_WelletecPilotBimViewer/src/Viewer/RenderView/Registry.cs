/*
 * Opens the requested registry hive in the default view, then opens the subkey read-only and
 * returns the named value, or null when the subkey is missing.
 */
using Microsoft.Win32;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    internal class Registry : IRegistry
    {
        public object GetValue(RegistryHive hive, string subKey, string valueName)
        {
            using (var key = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(subKey, false))
            {
                return key?.GetValue(valueName);
            }
        }
    }
}

/*
 * Reads, writes, creates and deletes registry entries under HKEY_CURRENT_USER in the default view.
 * Writing a value or creating a key first walks the subkey path and creates each missing level, so
 * callers may name a deep path that doesn't exist yet. Each key opened here is disposed at the end
 * of its call.
 */
using Microsoft.Win32;

namespace Welletec.Pilot.ClientCore
{
    public class Registry : IRegistry
    {
        public object GetValue(string hkcuSubKey, string valueName)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(hkcuSubKey, false))
            {
                // Returns null when the subkey is missing; RegistryKey.GetValue also returns null
                // when the value name is absent.
                return key?.GetValue(valueName);
            }
        }

        public bool SetValue(string hkcuSubKey, string valueName, object value)
        {
            // Creating the path first means the writable open below normally succeeds; false is
            // returned only if the key still can't be opened.
            CreateSections(hkcuSubKey);

            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(hkcuSubKey, true))
            {
                if (key == null)
                    return false;

                key.SetValue(valueName, value);
                return true;
            }
        }

        public bool CreateKey(string hkcuSubKey)
        {
            CreateSections(hkcuSubKey);
            // Reports whether the key exists once creation has run.
            return IsSubKeyExists(hkcuSubKey);
        }

        public bool DeleteKey(string hkcuSubKey, string deleteSubKey)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(hkcuSubKey, true))
            {
                if (key == null)
                    return false;

                // Removes the named subkey and everything under it. DeleteSubKeyTree throws if
                // that subkey doesn't exist, while a missing parent key makes the method return
                // false.
                key.DeleteSubKeyTree(deleteSubKey);
                return true;
            }
        }

        private static bool IsSubKeyExists(string hkcuSubKey)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(hkcuSubKey, true))
            {
                return key != null;
            }
        }

        private static void CreateSections(string hkcuSubKey)
        {
            // Builds the path one level at a time: "Software\A\B" checks and, if needed, creates
            // "Software", then "Software\A", then "Software\A\B".
            var sections = hkcuSubKey.Split('\\');
            if (sections.Length == 0)
                return;

            var section = string.Empty;
            foreach (var s in sections)
            {
                if (string.IsNullOrEmpty(section))
                    section = s;
                else
                    section = section + "\\" + s;

                if (!IsSubKeyExists(section))
                    CreateSubKey(section);
            }
        }

        private static void CreateSubKey(string hkcuSubKey)
        {
            // CreateSubKey opens or creates the key, and the returned handle is only disposed.
            using (RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey(hkcuSubKey)) { }
        }
    }
}

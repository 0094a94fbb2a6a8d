/*
 * Reads and writes settings files under one folder, each named after its unique name with a .xml
 * extension.
 */
using System;
using System.IO;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    public class SettingsStore
    {
        private readonly string _appDataFolder;

        public SettingsStore(string appDataFolder)
        {
            _appDataFolder = appDataFolder;
        }

        public void Save(string uniqueName, byte[] bytes)
        {
            // Any error, including a missing or read-only folder, is swallowed, and callers get no
            // sign that the write failed.
            try
            {
                string path = GetPath(uniqueName);
                // Creating the directory first lets a name with path separators such as
                // 'Layout/Main' be saved as Layout/Main.xml inside the folder.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception)
            {
               
            }
        }

        public byte[] Load(string uniqueName)
        {
            // A null or empty name, or a missing file, gives null; read errors after the existence
            // check are not caught.
            return string.IsNullOrEmpty(uniqueName) || !File.Exists(GetPath(uniqueName))
                ? null
                : File.ReadAllBytes(GetPath(uniqueName));
        }

        public string GetPath(string name)
        {
            return Path.Combine(_appDataFolder, name + ".xml");
        }
    }
}

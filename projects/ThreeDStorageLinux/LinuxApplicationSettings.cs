/*
 * Loads and saves the client's settings as indented JSON with Newtonsoft.Json. Load returns fresh
 * defaults when the file is missing or its content deserializes to null. Save creates the folder
 * before overwriting the file. TransportSettings is kept out of the file, so after Load it stays
 * null until the caller sets it.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The client's settings (006 IApplicationSettings), kept as JSON in the settings file; the
    // passwords are kept in their protected form (SafePassword).
    public class LinuxApplicationSettings : IApplicationSettings
    {
        public string Language { get; set; }
        public ConnectionParams ConnectionSettings { get; set; }
        public Tokens Tokens { get; set; }
        /// <summary>
        /// This is the only property with a non-default start value. Json.NET sets only the members
        /// present in the JSON, so a file that omits it still gives true.
        /// </summary>
        public bool ShowNotifications { get; set; } = true;
        public bool NeedCheckCacheSize { get; set; }
        public int CacheMaxSize { get; set; }
        public int CheckInterval { get; set; }
        public DateTime LastDateCacheCheck { get; set; }
        [JsonIgnore]
        public ITransportSettings TransportSettings { get; set; }

        public static LinuxApplicationSettings Load(string path)
        {
            if (!File.Exists(path))
                return new LinuxApplicationSettings();
            // A file holding the JSON null falls back to defaults here, while malformed JSON
            // throws from DeserializeObject.
            return JsonConvert.DeserializeObject<LinuxApplicationSettings>(File.ReadAllText(path)) ?? new LinuxApplicationSettings();
        }

        public void Save(string path)
        {
            // CreateDirectory does nothing when the folder already exists, so saving again needs
            // no check.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}

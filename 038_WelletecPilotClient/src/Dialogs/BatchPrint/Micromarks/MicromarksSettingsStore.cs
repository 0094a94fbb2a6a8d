using System;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks
{
    /// <summary>
    /// Keeps the micromarks settings of the batch print in a file of the user's local application folder.
    /// </summary>
    internal class MicromarksSettingsStore : IMicromarksSettingsStore
    {
        private const string FileName = "MicromarksSettings.xml";

        private static string FilePath => Path.Combine(SpecialDirectoryProvider.LocalApplicationFolder, FileName);

        public void Save(MicromarkSettings settings)
        {
            Directory.CreateDirectory(SpecialDirectoryProvider.LocalApplicationFolder);
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(MicromarkSettings)).Serialize(stream, settings);
            }
        }

        /// <summary>
        /// The default settings when none were saved or the file does not read.
        /// </summary>
        public MicromarkSettings Load()
        {
            if (!File.Exists(FilePath))
                return new MicromarkSettings();

            try
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    return (MicromarkSettings)new XmlSerializer(typeof(MicromarkSettings)).Deserialize(stream) ?? new MicromarkSettings();
                }
            }
            catch (InvalidOperationException)
            {
                return new MicromarkSettings();
            }
        }
    }
}

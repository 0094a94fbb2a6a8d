using System.IO;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Configuration of a single (not clustered) server, kept in one XML settings file. Loading
    /// applies the file's input limits; Save (also reached through DatabasesConfiguration.Save)
    /// writes the current configuration back to the same file. The administrators journal is kept
    /// beside the settings file, named after it with the extension "adminjournal.db".
    /// </summary>
    public class ServerConfiguration
    {
        private const string ADMIN_JOURNAL_EXTENSION = "adminjournal.db";

        private readonly ConfigurationSerializer _serializer;

        public ServerConfiguration(string configFileName)
        {
            _serializer = new ConfigurationSerializer(configFileName);
            var configuration = _serializer.Deserialize();
            ApplyInputLimits(configuration);
            DatabasesConfiguration = new DatabasesConfiguration(Save, configuration, Path.ChangeExtension(configFileName, ADMIN_JOURNAL_EXTENSION));
        }

        public DatabasesConfiguration DatabasesConfiguration { get; }

        public void Save()
        {
            _serializer.Serialize(DatabasesConfiguration.Configuration);
        }

        /// <summary>
        /// Makes the limits of the configuration the ones the server checks input against; a
        /// configuration without limits gives the compiled defaults. Invalid limits throw and leave
        /// the current ones in force.
        /// </summary>
        public static void ApplyInputLimits(Core.Configuration configuration)
        {
            ServerInputLimits.Apply(configuration?.InputLimits);
        }
    }
}

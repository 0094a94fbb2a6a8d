/*
 * Brings the XML settings file up to the latest version, one step at a time. The stored Version
 * value is the index of the first script to run. Each script from that index onward runs in order:
 * the file is backed up before the script, the Version node is set to the script's Version after
 * it, and the document is then saved. A failing step is logged and rethrown, so the file on disk
 * stays at the last completed step.
 */
using System;
using System.Globalization;
using System.Xml;
using log4net;
using Pri.LongPath;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public static class ConfigurationUpdater
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigurationUpdater));

        /// <summary>
        /// Matches a Version element anywhere in the document; GetVersion and SetVersion use the
        /// first match.
        /// </summary>
        internal const string xPathVersion = @"//Version";
        internal const string xPathDatabasesList = @"//Databases";
        internal const string xPathLdapServer = @"//LdapServer";
        internal const string xPathAdministrator = @"//ServerAdministrator";
        internal const string xPathPasswordNodeOld = @"@SafePassword";
        internal const string PasswordNodeNameNew = "PasswordHash";
        internal const string AccessNodeName = "Access";

        /// <summary>
        /// Position matters: the script at index i takes the file from version i to its own
        /// Version, i + 1. For example, index 4 holds EmptyUpdateScript(5) and index 6 holds
        /// Reservation with Version 7. A stored version of 5 therefore starts at index 5 and runs
        /// the remaining five scripts.
        /// </summary>
        private static readonly ConfigurationUpdateScript[] UpdateScripts = new ConfigurationUpdateScript[]
        {
            new AddAttribute_version(),
            new AddAttributeToDataBases_WarmUp(),
            new AddFileAcrhiveInfo(),
            new UpdateAdminLdapPasswords(),
            new EmptyUpdateScript(5),
            new MigrateLdapSetting(),
            new Reservation.Reservation(),
            new Reservation2.S8_Reservations(),
            new S9_EncryptedPasswordToHashConversion(),
            new S10_AdministratorAccessFlags()
        };

        public static void Update(string filename)
        {
            // A missing file only logs a warning; nothing is created or updated.
            if (File.Exists(filename))
            {
                var document = new XmlDocument();
                document.Load(filename);

                // A file with no Version node counts as version 0, so every script runs.
                var version = GetVersion(document);
                var updateParams = new UpdateParameters { Configuration = document, Directory = Path.GetDirectoryName(filename) };

                // With a stored version equal to or above the script count (10 here), the loop
                // does not run.
                for (var i = version; i < UpdateScripts.Length; i++)
                {
                    _logger.Info($"Starting configuration update to version - {i + 1}");

                    try
                    {
                        // Backup current configuration
                        var backupDirectory = Path.Combine(Path.GetDirectoryName(filename), "Config_Backups");
                        if (!Directory.Exists(backupDirectory))
                        {
                            Directory.CreateDirectory(backupDirectory);
                        }
                        // The backup is named after the version being replaced, for example
                        // settings.xml.backup_v7 before the script at index 7 runs. An earlier
                        // backup with the same name is overwritten.
                        var backupFilename = Path.Combine(backupDirectory, $"settings.xml.backup_v{i}");
                        document.Save(backupFilename);
                        _logger.Info($"Configuration version {i} backed up: '{backupFilename}'");

                        // Updating...
                        UpdateTo(i, updateParams);
                        // Saving after each step keeps completed steps on disk if a later step
                        // fails.
                        document.Save(filename);

                        _logger.Info($"Configuration update to version - {i + 1} success.");
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Configuration update to version - {i + 1} failed. Exception:{e}");
                        // Rethrowing stops the loop, so later scripts do not run.
                        throw;
                    }
                }

                _logger.Info("Configuration has actual version");
            }
            else
            {
                _logger.Warn("Configuration file isn't exist");
            }
        }

        private static void UpdateTo(int index, UpdateParameters updateParams)
        {
            UpdateScripts[index].Update(updateParams);
            // The version is written only after Update returns; SetVersion throws if the document
            // has no Version node at that point.
            SetVersion(updateParams.Configuration, UpdateScripts[index].Version);
        }

        private static void SetVersion(XmlDocument document, int newVersion)
        {
            var versionNode = document.SelectSingleNode(xPathVersion) ?? throw new Exception(@"Node ""Version"" not found");
            versionNode.InnerText = newVersion.ToString();
        }

        private static int GetVersion(XmlDocument document)
        {
            var versionNode = document.SelectSingleNode(xPathVersion);
            if (versionNode != null)
                return int.Parse(versionNode.InnerText, CultureInfo.InvariantCulture);
            return 0;
        }
    }
}

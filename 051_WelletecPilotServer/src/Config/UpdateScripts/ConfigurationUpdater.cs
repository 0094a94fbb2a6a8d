/*
 * Brings a settings XML file up to the latest configuration version by running update scripts in
 * order. The stored Version serves as an index into UpdateScripts. For each index, the document is
 * backed up, the script at that index runs, its Version is written into the document, and the file
 * is saved. Because the file is saved after every step, a failure leaves it at the last completed
 * version and the next run resumes there. A missing file only logs a warning.
 */
using System.Globalization;
using System.Xml;
using Pri.LongPath;
using log4net;
using Welletec.Pilot.Server.Config.UpdateScripts.Reservation;
using Welletec.Pilot.Server.Config.UpdateScripts.Reservation2;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public static class ConfigurationUpdater
    {
        internal const string xPathVersion = "//Version";
        internal const string xPathDatabasesList = "//Databases";
        internal const string xPathLdapServer = "//LdapServer";
        internal const string xPathAdministrator = "//ServerAdministrator";
        internal const string xPathPasswordNodeOld = "@SafePassword";
        internal const string PasswordNodeNameNew = "PasswordHash";

        internal const string AccessNodeName = "Access";
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigurationUpdater));

        /// <summary>
        /// Order matters: a script's index is the version it upgrades from. Where Version is shown
        /// it equals index + 1: EmptyUpdateScript(5) is at index 4, Reservation (7) at index 6, and
        /// S8_Reservations (8) at index 7.
        /// </summary>
        private static readonly ConfigurationUpdateScript[] UpdateScripts = {
                                                                                new AddAttribute_version(),
                                                                                new AddAttributeToDataBases_WarmUp(),
                                                                                new AddFileAcrhiveInfo(),
                                                                                new UpdateAdminLdapPasswords(),
                                                                                new EmptyUpdateScript(5),
                                                                                new MigrateLdapSetting(),
                                                                                new Config.UpdateScripts.Reservation.Reservation(),
                                                                                new S8_Reservations(),
                                                                                new S9_EncryptedPasswordToHashConversion(),
                                                                                new S10_AdministratorAccessFlags()
                                                                            };

        public static void Update(string filename)
        {
            if (Pri.LongPath.File.Exists(filename))
            {
                var xDocument = new XmlDocument();
                xDocument.Load(filename);
                var currentVersion = GetVersion(xDocument);
                var updateParams = new UpdateParameters()
                    {
                        Configuration = xDocument, 
                        Directory = Pri.LongPath.Path.GetDirectoryName(filename)
                    };
                // Example: a file at version 6 runs indices 6 to 9; a version of 10 (the array
                // length) or more runs nothing.
                for (int i = currentVersion; i < UpdateScripts.Length; i++)
                {
                    _logger.Info($"Starting configuration update to version - {i + 1}");

                    try
                    {
                        // Создаем бэк-ап
                        var backuPath = Pri.LongPath.Path.Combine(Pri.LongPath.Path.GetDirectoryName(filename), "Config_Backups");
                        if (!Pri.LongPath.Directory.Exists(backuPath))
                            Pri.LongPath.Directory.CreateDirectory(backuPath);
                        // The backup name is always settings.xml plus the version before this
                        // step, whatever the config file is called; an existing backup of that
                        // version is overwritten.
                        var backupFilename = Pri.LongPath.Path.Combine(backuPath, $"settings.xml.backup_v{i}");
                        xDocument.Save(backupFilename);
                        _logger.Info($"Configuration version {i} backed up: '{backupFilename}'");

                        // Конвертация
                        UpdateTo(i, updateParams);
                        xDocument.Save(filename);
                        _logger.Info($"Configuration update to version - {i + 1} success.");
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Configuration update to version - {i + 1} failed. Exception:{e}");
                        // Rethrown so no later script runs on a half-updated document; the file on
                        // disk keeps the last saved version.
                        throw;
                    }
                }
                _logger.Info($"Configuration has actual version");
            }
            else
                _logger.Warn("Configuration file isn't exist");
        }

        private static void UpdateTo(int index, UpdateParameters updateParams)
        {
            UpdateScripts[index].Update(updateParams);
            // The version is written only after the script returns, so a throwing script leaves
            // the document's version unchanged.
            SetVersion(updateParams.Configuration, UpdateScripts[index].Version);
        }

        private static void SetVersion(XmlDocument document, int newVersion)
        {
            var node = document.SelectSingleNode(xPathVersion);
            if (node == null)
                throw new Exception("Node \"Version\" not found");
            node.InnerText = newVersion.ToString();
        }

        private static int GetVersion(XmlDocument document)
        {
            var node = document.SelectSingleNode(xPathVersion);
            // No Version node counts as version 0, so every script runs; a non-numeric value
            // throws FormatException.
            return node == null ? 0 : int.Parse(node.InnerText, CultureInfo.InvariantCulture);
        }
    }
}

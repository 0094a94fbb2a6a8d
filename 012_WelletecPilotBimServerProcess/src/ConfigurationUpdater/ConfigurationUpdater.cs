/*
 * Brings an XML configuration file up to the newest version by running ordered update scripts. The
 * number in the Version element is the index of the first script still to run, and after each
 * script its Version is written back. So the scripts must stay in ascending order, with Version
 * equal to position plus one. The file is saved after every step, so a failure leaves it at the
 * last successful version, and the exception is rethrown to the caller.
 */
using System;
using Welletec.Pilot.BimServer.Process.ConfigurationUpdater.UpdateScripts;
using log4net;
using Pri.LongPath;
using System.Xml;

namespace Welletec.Pilot.BimServer.Process.ConfigurationUpdater
{
    public static class ConfigurationUpdater
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigurationUpdater));
        public static int GetLatestVersion() => UpdateScripts.Length;

        internal const string xPathVersion = "//Version";
        internal const string xPathPassword = "//SafePassword";

        private static ConfigurationUpdateScript[] UpdateScripts = new ConfigurationUpdateScript[]
        {
            new AddAttribute_version(),
            new UpdateAdminProxyPasswords()
        };

        public static void Update(string filename)
        {
            if (File.Exists(filename))
            {
                var doc = new XmlDocument();
                doc.Load(filename);

                // Example: a file without a Version element reads as 0, so both scripts run and
                // the saved file ends at 2; a file already holding 2 skips the loop.
                int version = GetVersion(doc);

                for (int i = version; i < UpdateScripts.Length; i++)
                {
                    _logger.Info($"Starting configuration update to version - {i+1}");
                    try
                    {
                        UpdateTo(i, doc);
                        doc.Save(filename);
                        _logger.Info($"Configuration update to version - {i+1} success.");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Configuration update to version - {i+1} failed. Exception:{ex}");
                        throw;
                    }
                }

                _logger.Info($"Configuration has actual version");
            }
            else
            {
                _logger.Info($"Configuration file isn't exist");
            }
        }

        private static void UpdateTo(int index, XmlDocument document)
        {
            UpdateScripts[index].Update(document);
            SetVersion(document, UpdateScripts[index].Version);
        }

        private static void SetVersion(XmlDocument document, int newVersion)
        {
            var versionElement = document.SelectSingleNode(xPathVersion);
            if (versionElement == null)
            {
                throw new Exception("Node \"Version\" not found");
            }
            versionElement.InnerText = newVersion.ToString();
        }

        private static int GetVersion(XmlDocument document)
        {
            var versionElement = document.SelectSingleNode(xPathVersion);
            if (versionElement != null)
            {
                // Non-numeric text makes int.Parse throw, which escapes Update before any script
                // runs.
                return int.Parse(versionElement.InnerText);
            }
            return 0;
        }
    }
}

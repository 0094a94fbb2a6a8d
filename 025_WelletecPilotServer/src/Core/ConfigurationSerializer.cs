/*
 * Persists a Configuration as XML at one file path and reads it back, with one lock serializing
 * every read and write made through the instance. Serialize writes the whole document to a side
 * file with the .tmp suffix and then swaps that file into place, retrying the swap. Deserialize
 * returns a default Configuration when no file exists. It rejects a file in which an unknown
 * element appears inside the input limits section.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Core
{
    public class ConfigurationSerializer
    {
        private readonly string _filePath;
        private const string TEMP_FILE_POSTFIX = ".tmp";
        private const string BACKUP_FILE_POSTFIX = ".bak";

        private readonly object _locker = new object();

        public ConfigurationSerializer(string filePath)
        {
            _filePath = filePath;
        }

        public void Serialize(Configuration configuration)
        {
            lock (_locker)
            {
                // The document is written out completely before the target is touched, so if
                // serialization throws, the existing configuration file is unchanged.
                var tempFilePath = _filePath + TEMP_FILE_POSTFIX;
                using (var fs = File.Create(tempFilePath))
                {
                    Serializer.Serialize(fs, configuration);
                }

                const int writeFileAttempts = 4;
                Exception errorWrite = null;
                // Up to four swap attempts are made. TryMove resets errorWrite to null on success,
                // so after the loop it holds an exception only when all four attempts failed, and
                // then the last one is thrown.
                for (var i = 0; i < writeFileAttempts; i++)
                {
                    if (TryMove(tempFilePath, out errorWrite))
                    {
                        break;
                    }
                }

                if (errorWrite != null)
                {
                    throw errorWrite;
                }
            }
        }

        private bool TryMove(string tempFilePath, out Exception error)
        {
            try
            {
                error = null;
                var backupFilePath = _filePath + BACKUP_FILE_POSTFIX;

                if (File.Exists(_filePath))
                {
                    // Atomically swap the content of tempFilePath and _filePath, saving the old content in backupFilePath.
                    File.Replace(tempFilePath, _filePath, backupFilePath);
                    // The .bak copy that File.Replace makes of the previous file is removed once
                    // the swap has succeeded.
                    File.Delete(backupFilePath);
                }
                else
                {
                    File.Move(tempFilePath, _filePath);
                }

                return true;
            }
            catch (Exception e)
            {
                error = e;
                return false;
            }
        }

        /// <summary>
        /// These extra types are passed to XmlSerializer alongside Configuration, including the
        /// FileArchiveParametersS3 subclass.
        /// </summary>
        private static readonly Type[] Types =
        {
            typeof(Configuration),
            typeof(ServerParamaters),
            typeof(DatabaseParameters),
            typeof(ServerAdministrator),
            typeof(FileArchiveParametersS3),
            typeof(FileArchiveParameters),
            typeof(TextSearchServer),
            typeof(LdapServer),
            typeof(ADAttributesMapping)
        };

        private static readonly XmlSerializer Serializer =
            new XmlSerializer(
                typeof(Configuration),
                Types);

        public Configuration Deserialize()
        {
            lock (_locker)
            {
                if (!File.Exists(_filePath))
                    return new Configuration();

                // A fresh serializer is built on each call rather than using the static
                // Serializer, so the watcher's UnknownElement handler does not stay attached
                // across calls.
                var serializer = new XmlSerializer(
                        typeof(Configuration),
                        Types);
                var watcher = UnknownInputLimit.Watch(serializer);

                var reader = new StreamReader(_filePath);

                var configuration = (Configuration)serializer.Deserialize(reader);

                reader.Close();

                // This check runs after the whole file is read, so a single misspelled InputLimits
                // element makes the load throw instead of silently keeping that limit's default.
                watcher.ThrowIfFound();

                return configuration;
            }
        }
    }
}

/*
 * Remembers the database id found for each server URL and the person id found for each person URL,
 * persisting both maps through the shared settings serializer, and builds local database file
 * paths from them. The constructor restores stored entries and every Initialized call saves them
 * again. Path creation moves a folder from the older username-keyed layout when the new folder is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
    internal class DatabaseSettingsKeeper : IDatabaseResolver, ISupportSettingsSerialization
    {
        private readonly string _localCachePath;
        private Dictionary<string, Guid> _databases = new Dictionary<string, Guid>();
        private Dictionary<string, int> _users = new Dictionary<string, int>();

        public DatabaseSettingsKeeper(string localCachePath)
        {
            _localCachePath = localCachePath;
            SettingsSerializer.Current.Restore(this);
        }

        public void Initialized(string serverUrl, Guid databaseId, string personUrl, int personId)
        {
            // Remove before Add replaces an existing entry for the same URL, since Add alone would
            // throw on a duplicate key.
            _databases.Remove(serverUrl);
            _databases.Add(serverUrl, databaseId);
            _users.Remove(personUrl);
            _users.Add(personUrl, personId);
            // Saving on every call keeps the stored settings in step with both maps.
            SettingsSerializer.Current.Save(this);
        }

        public int GetPersonId(string personUrl)
        {
            if (_users.ContainsKey(personUrl))
            {
                return _users[personUrl];
            }
            // int.MinValue marks an unknown person URL, so callers must check for that value.
            return int.MinValue;
        }

        public Guid GetDatabaseId(string url)
        {
            if (_databases.ContainsKey(url))
            {
                return _databases[url];
            }
            // Guid.Empty stands for an unknown server URL.
            return Guid.Empty;
        }

        public string CreateFileStorageDatabasePath(Guid databaseId, string username, int personId)
        {
            return CreateDatabasePath(databaseId, username, personId, SpecialDirectoryProvider.FileStorageDatabaseFileExtension);
        }

        public string CreateDatabasePath(Guid databaseId, string username, int personId)
        {
            return CreateDatabasePath(databaseId, username, personId, SpecialDirectoryProvider.DatabaseFileExtension);
        }

        private string CreateDatabasePath(Guid databaseId, string username, int personId, string databaseFileExtension)
        {
            // Folder layout is the databases directory, then the database id, then the person id;
            // invariant culture keeps the digits the same on any locale, so person 42 gives folder
            // 42.
            string databaseFolder = Path.Combine(SpecialDirectoryProvider.GetLocalDatabasesDirectory(_localCachePath), databaseId.ToString(), personId.ToString(CultureInfo.InvariantCulture));
            if (!Directory.Exists(databaseFolder))
            {
                // Migration runs only when the new folder is missing, so an existing new folder is
                // never replaced by old data.
                ConvertFromOldVersion(databaseId, username, databaseFolder);
            }
            Directory.CreateDirectory(databaseFolder);
            // CreateDirectory does nothing if the folder already exists; the file is named after
            // the database id, with its extension replaced by the requested one.
            return Path.ChangeExtension(Path.Combine(databaseFolder, databaseId.ToString()), databaseFileExtension);
        }

        private static void ConvertFromOldVersion(Guid databaseId, string username, string databaseFolder)
        {
            string oldDatabaseFolder = Path.Combine(SpecialDirectoryProvider.OldLocalDatabasesDirectory, username, databaseId.ToString());
            if (Directory.Exists(oldDatabaseFolder))
            {
                // Directory.Move needs the target's parent to exist and the target itself to be
                // absent, which the caller's existence check ensures.
                DirectoryHelper.CreateDirectory(Path.GetDirectoryName(databaseFolder), true);
                Directory.Move(oldDatabaseFolder, databaseFolder);
            }
        }

        [SerializableSetting]
        public List<DbRegistryS> Databases
        {
            get
            {
                return _databases.Select(x => new DbRegistryS { Id = x.Value, Url = x.Key}).ToList();
            }
            set
            {
                // ToDictionary throws if two stored entries share a URL.
                _databases = value.ToDictionary(pair => pair.Url, pair => pair.Id);
            }
        }

        [SerializableSetting]
        public List<DbVectorS> Users
        {
            get
            {
                return _users.Select(x => new DbVectorS { Id = x.Value, Url = x.Key }).ToList();
            }
            set
            {
                _users = value.ToDictionary(pair => pair.Url, pair => pair.Id);
            }
        }

        public string UniqueName
        {
            get { return "databases"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}

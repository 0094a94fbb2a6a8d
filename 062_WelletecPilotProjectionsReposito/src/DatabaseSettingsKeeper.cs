/*
 * Keeps two persisted lookups, server URL to database id and person URL to person id, and builds
 * per-database, per-person file paths under the local cache. The maps are stored through
 * SettingsSerializer: the constructor calls Restore on this instance, Initialized calls Save, and
 * the two list properties convert between the private dictionaries and serializable records. Path
 * creation makes sure the folder exists. When the folder is missing, it first tries to move an
 * older per-username folder into place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DatabaseSettingsKeeper : IDatabaseResolver, ISupportSettingsSerialization
    {
        private readonly string _localCachePath;

        /// <summary>
        /// Keyed by server URL. A restored list with a repeated Url makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, Guid> _databases = new Dictionary<string, Guid>();

        [SerializableSetting]
        public List<DbRegistryS> Databases 
        { 
            // Each get builds a fresh list, so editing the returned list does not change the map.
            // Assigning Databases replaces the whole map.
            get => _databases.Select(x => new DbRegistryS() { Id = x.Value, Url = x.Key }).ToList(); 
            set => _databases = value.ToDictionary(pair => pair.Url, pair => pair.Id); 
        }

        private Dictionary<string, int> _users = new Dictionary<string, int>();

        [SerializableSetting]
        public List<DbVectorS> Users
        {
            get => _users.Select(x => new DbVectorS() { Id = x.Value, Url = x.Key }).ToList();
            set => _users = value.ToDictionary(pair => pair.Url, pair => pair.Id);
        }

        public DatabaseSettingsKeeper(string localCachePath)
        {
            _localCachePath = localCachePath;
            // Called last, so _localCachePath is already set when the serializer works on this
            // instance.
            SettingsSerializer.Current.Restore(this);
        }

        public void Initialized(string serverUrl, Guid databaseId, string personUrl, int personId)
        {
            // Remove before Add makes this an overwrite: a URL seen again keeps only its latest
            // id, where a plain Add would throw on the duplicate key.
            _databases.Remove(serverUrl);
            _databases.Add(serverUrl, databaseId);
            _users.Remove(personUrl);
            _users.Add(personUrl, personId);

            SettingsSerializer.Current.Save(this);
        }

        public int GetPersonId(string personUrl)
        {
            if (!string.IsNullOrEmpty(personUrl) && _users.ContainsKey(personUrl))
                return _users[personUrl];
            // Int32.MinValue marks a null, empty or unknown URL. Callers must test for it, because
            // no exception is thrown.
            return Int32.MinValue;
        }

        public Guid GetDatabaseId(string url)
        {
            if (!string.IsNullOrEmpty(url) && _databases.ContainsKey(url))
                return _databases[url];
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
            // The folder layout is <local databases>/<databaseId>/<personId>. Invariant culture
            // keeps the person id text the same under any locale, for example -5 becomes "-5".
            var databaseFolder = Path.Combine(SpecialDirectoryProvider.GetLocalDatabasesDirectory(_localCachePath), databaseId.ToString(), personId.ToString(CultureInfo.InvariantCulture));
            if (!Directory.Exists(databaseFolder))
            {
                // проверка на старую версию подключения к серверу
                ConvertFromOldVersion(databaseId, username, databaseFolder);
            }

            // Does nothing if the folder already exists or was just moved in by the conversion.
            Directory.CreateDirectory(databaseFolder);
            // For personId 42 the result is <local databases>/<id>/42/<id> with the requested
            // extension applied through Path.ChangeExtension.
            return Path.ChangeExtension(Path.Combine(databaseFolder, databaseId.ToString()), databaseFileExtension);
        }

        private static void ConvertFromOldVersion(Guid databaseId, string username, string databaseFolder)
        {
            var old = Path.Combine(SpecialDirectoryProvider.OldLocalDatabasesDirectory, username, databaseId.ToString());
            if (Directory.Exists(old))
            {
                // Directory.Move needs the destination's parent to exist, so the <databaseId>
                // level is created first. The person folder itself must not exist yet for the move
                // to succeed.
                Core.DirectoryHelper.CreateDirectory(Path.GetDirectoryName(databaseFolder), true);
                Directory.Move(old, databaseFolder);
            }
        }

        public string UniqueName => @"databases";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName) {}

        /// <summary>
        /// Returns false for every version, so no stored value is converted.
        /// </summary>
        public bool Convert(ref object value, int version) => false;
    }
}

/*
 * Internal store of per-database states. It extends the state provider with name enumeration,
 * existence checks, renaming, removal, connection data lookup, and a handler for global state
 * updates that arrive as Redis data.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Collections.Generic;

namespace Welletec.Pilot.Server
{
    internal interface IDatabaseStateStorage : IDatabaseStateProvider
    {
        IEnumerable<string> GetDatabaseNames();

        Dictionary<string, DatabaseState> GetDatabaseStates();

        bool Exists(string databaseName);

        /// <summary>
        /// save defaults to true.
        /// </summary>
        void Rename(string oldName, string newName, bool save = true);

        /// <summary>
        /// Forgets the name of a database that left this server.
        /// </summary>
        void Remove(string databaseName);

        IDatabaseConnectionData GetDatabaseConnectionData(string databaseName);

        void OnGlobalDatabaseStateChanged(RedisDatabaseStateData data);
    }
}

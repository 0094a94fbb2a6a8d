/*
 * Lists the ids of all stored objects, sorted ascending by the database, as a read-only list; the
 * command is created once and reused on every call.
 */
using System;
using Npgsql;
using System.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectsAllGuidsSelector : IObjectsGuidsSelector, IDisposable
    {
        private readonly NpgsqlCommand _command;

        public ObjectsAllGuidsSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand() { Connection = connection, CommandText = "SELECT id FROM objects ORDER BY id" };
        }      
        
        /// <summary>
        /// An empty table yields an empty list, and the whole result is held in memory, one Guid
        /// per object.
        /// </summary>
        public async Task<IReadOnlyList<Guid>> SelectAsync()
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<Guid>();
                while (await reader.ReadAsync())
                {
                    result.Add(reader.GetGuid(0));
                }
                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }  
}

/*
 * Returns the distinct ids of people subscribed to any of a set of objects in one round trip. The
 * object ids are sent as a single uuid array parameter and matched with = ANY.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class SubscriptionsBulkSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramId;

        public SubscriptionsBulkSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "SELECT person_id FROM subscriptions WHERE obj_id = ANY (@ids)"
            };

            _paramId = new NpgsqlParameter
            {
                ParameterName = "@ids",
                NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Uuid
            };

            _command.Parameters.Add(_paramId);
        }

        public async Task<IReadOnlyCollection<int>> SelectAsync(IEnumerable<Guid> objIds)
        {
            // The sequence is turned into a Guid[] to fit the uuid[] parameter. An empty input
            // matches no rows and yields an empty set.
            _paramId.Value = objIds.ToArray();

            // The HashSet keeps each person once, even when they are subscribed to several of the
            // given objects. For example, person 7 subscribed to two of the objects appears once.
            var result = new HashSet<int>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var id = reader.GetInt32(0);
                    result.Add(id);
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

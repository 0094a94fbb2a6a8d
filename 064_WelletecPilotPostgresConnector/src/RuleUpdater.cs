/*
 * Stores a rule by serializing its Dto into bytes and writing them to the rules table under the
 * rule's id. The upsert inserts a new row, or replaces only the description when the id already
 * exists, so one call covers both create and update.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class RuleUpdater : DisposableCommandBase
    {
        private const string COMMAND = "INSERT INTO rules (id, description) "
                                       + "VALUES (@id, @description) "
                                       + "ON CONFLICT (id) DO UPDATE SET description = excluded.description";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramDescription;

        public RuleUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramDescription = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@description" };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramDescription);
        }

        public async Task UpdateAsync(INRule obj)
        {
            _paramId.Value = obj.Id;
            // The Dto is serialized into the stream and copied out with ToArray, which returns the
            // whole buffer whatever the stream position.
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, obj.Dto);
                stream.Position = 0;
                _paramDescription.Value = stream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }
    }
}

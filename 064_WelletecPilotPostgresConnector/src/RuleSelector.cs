/*
 * Reads one rule by Guid id from the description column and deserializes it into a DRule. No
 * matching row returns null. A row whose description is NULL or not a byte array throws
 * SqlNullValueException.
 */
using Welletec.Pilot.Common;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class RuleSelector : DisposableCommandBase
    {
        private const string COMMAND = "SELECT description FROM rules WHERE id = @id";

        private readonly NpgsqlParameter _paramId;

        public RuleSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DRule> SelectAsync(Guid id)
        {
            _paramId.Value = id;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;

                // The description column holds the serialized bytes that RuleUpdater writes; the
                // type check binds them for the stream.
                if (!(reader.GetValue(0) is byte[] bytes))
                    throw new System.Data.SqlTypes.SqlNullValueException();

                using (var stream = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DRule>(stream);
                }
            }
        }
    }
}

/*
 * Reads every changeset whose numeric id falls within an inclusive range, rebuilding each from its
 * protobuf blob and then overwriting Identity and Id with the values stored in their own columns.
 * The two bigint parameters are created once and refilled on each call, and the static Deserialize
 * is shared with LastChangesetSelector.
 */
using Welletec.Pilot.Common;
using Npgsql;
using System.IO;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChangesetSelector : DisposableCommandBase
    {
        private const string COMMAND = "SELECT data, identity, id FROM changesets WHERE id >= @minId AND id <= @maxId";
        private readonly NpgsqlParameter _paramFirst;
        private readonly NpgsqlParameter _paramLast;
        
        public ChangesetSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramFirst = new NpgsqlParameter() { DbType = DbType.Int64, ParameterName = "@minId" };
            _paramLast = new NpgsqlParameter() { DbType = DbType.Int64, ParameterName = "@maxId" };
            _command.Parameters.Add(_paramFirst);
            _command.Parameters.Add(_paramLast);
        }

        /// <summary>
        /// Both bounds are inclusive: first 3 and last 5 returns whichever of ids 3, 4 and 5 exist,
        /// and first greater than last returns an empty list. The query has no ORDER BY, so list
        /// order is whatever the database yields.
        /// </summary>
        public async Task<List<DChangeset>> SelectAsync(long first, long last)
        {
            _paramFirst.Value = first;
            _paramLast.Value = last;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DChangeset>();
                while (await reader.ReadAsync())
                {
                    var changeset = Deserialize((byte[])reader.GetValue(0));
                    changeset.Identity = reader.GetGuid(1);
                    changeset.Id = reader.GetInt64(2);
                    result.Add(changeset);
                }
                return result;
            }
        }

        internal static DChangeset Deserialize(byte[] bytes)
        {
            using (var memoryStream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangeset>(memoryStream);
            }
        }
    }
}

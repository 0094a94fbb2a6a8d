/*
 * Records a changeset and advances the last_change of its objects in one SQL statement, as an
 * optimistic concurrency check. The caller passes each changed object together with the
 * last_change it last saw. The statement inserts the changeset and stamps the objects only if
 * every existing object still has that value; otherwise nothing is written and
 * ConcurrentObjectChangeException is raised.
 */
using Welletec.Pilot.Common;
using System;
using Npgsql;
using System.Linq;
using NpgsqlTypes;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using System.Collections.Generic;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public class LastChangeUpdater : DisposableCommandBase
    {
        /// <summary>
        /// The CTEs run as one statement: input zips the two arrays row by row, all_match is NULL
        /// when no listed object exists (including an empty list) and COALESCE turns that into
        /// true, and the new id is MAX(id)+1, or 1 for an empty table. Example: objects A at 5 and
        /// B at 7, the caller passes (A,5) and (B,7), and the max id is 41, so changeset 42 is
        /// inserted and both objects get last_change 42. If B were at 8, bool_and would be false,
        /// no insert would happen and changeset_id would be NULL.
        /// </summary>
        private const string COMMAND = @"
              WITH input AS (
                SELECT *
                FROM unnest(
                    @obj_ids::uuid[],
                    @prev_last_changes::bigint[]
                ) AS t(obj_id, previous_last_change)
            ),
            all_match AS (
                SELECT COALESCE(
                    (SELECT bool_and(o.last_change = i.previous_last_change)
                     FROM objects o
                     JOIN input i ON o.id = i.obj_id),
                    true
                ) AS ok
            ),
            ins_changeset AS (
                INSERT INTO changesets (id, identity, data)
                SELECT (SELECT COALESCE(MAX(id), 0) + 1 FROM changesets), @identity::uuid, @data
                WHERE (SELECT ok FROM all_match)
                RETURNING id
            ),
            upd_objects AS (
                UPDATE objects o
                SET last_change = c.id
                FROM input i
                CROSS JOIN ins_changeset c
                WHERE o.id = i.obj_id
                  AND o.last_change = i.previous_last_change
                RETURNING o.id
            )
            SELECT
                COALESCE((SELECT ok FROM all_match), false) AS success,
                (SELECT id FROM ins_changeset) AS changeset_id;
    ";

        private readonly NpgsqlParameter _paramObjIds;
        private readonly NpgsqlParameter _paramPrevLastChanges;
        private readonly NpgsqlParameter _paramIdentity;
        private readonly NpgsqlParameter _paramData;

        public LastChangeUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramObjIds = new NpgsqlParameter { ParameterName = "@obj_ids", NpgsqlDbType = NpgsqlDbType.Uuid | NpgsqlDbType.Array };
            _paramPrevLastChanges = new NpgsqlParameter { ParameterName = "@prev_last_changes", NpgsqlDbType = NpgsqlDbType.Bigint | NpgsqlDbType.Array };
            _paramIdentity = new NpgsqlParameter { ParameterName = "@identity", DbType = System.Data.DbType.Guid };
            _paramData = new NpgsqlParameter { ParameterName = "@data", NpgsqlDbType = NpgsqlDbType.Bytea };

            _command.Parameters.Add(_paramObjIds);
            _command.Parameters.Add(_paramPrevLastChanges);
            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// Both arrays are built from the same list in the same order, so each object id lines up
        /// with its expected previous value; the ids are taken from each change's New object.
        /// </summary>
        public async Task<long> ExecuteAsync(DChangeset changeset, List<(DChange change, long previousLastChange)> items)
        {
            var ids = items.Select(i => i.change.New.Id).ToArray();   // Guid[]
            var prev = items.Select(i => i.previousLastChange).ToArray(); // long[]

            var identity = changeset.Identity;

            using (var memoryStream = new System.IO.MemoryStream())
            {
                ProtoSerializer.Serialize(memoryStream, changeset);
                memoryStream.Position = 0;
                _paramData.Value = memoryStream.ToArray();
            }

            _paramObjIds.Value = ids;
            _paramPrevLastChanges.Value = prev;
            _paramIdentity.Value = identity;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                // The final SELECT has no FROM and so yields one row; a missing row means the
                // statement itself failed rather than that a conflict was found.
                if (!await reader.ReadAsync())
                    throw new InvalidOperationException("Failed to save last changeset");

                bool success = reader.GetBoolean(0);
                long? changesetId = await reader.IsDBNullAsync(1)
                                    ? null
                                    : reader.GetInt64(1);

                if (!success || !changesetId.HasValue)
                    throw new ConcurrentObjectChangeException();

                return changesetId.Value;
            }
        }


    }
}

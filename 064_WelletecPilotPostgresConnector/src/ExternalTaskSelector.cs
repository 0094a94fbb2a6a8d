/*
 * Loads one external task by id and holds the row-to-DExternalTask mapping that the other external
 * task selectors call. SelectAsync returns null when no row matches; otherwise only the first row
 * is read.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ExternalTaskSelector : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramId;
        private const string COMMAND = "SELECT * FROM external_tasks WHERE id = @id";
        public ExternalTaskSelector(NpgsqlConnection connection)
            : base(connection, COMMAND) 
        {
            _paramId = new NpgsqlParameter("@id", DbType.Guid);
            _command.Parameters.Add(_paramId);
        }

        public async Task<DExternalTask> SelectAsync(Guid id)
        {
            _paramId.Value = id;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;

                return FillExternalTask(reader);
            }
        }

        /// <summary>
        /// Maps the reader's current row by column name. Columns read with 'as' become null when
        /// the database holds NULL, because DBNull fails that conversion. id, initiator_id,
        /// date_created and is_canceled are cast directly, so a NULL in any of them throws.
        /// </summary>
        public static DExternalTask FillExternalTask(System.Data.Common.DbDataReader reader)
        {
            return new DExternalTask()
            {
                Id = (Guid)reader["id"],
                Type = reader["type"].ToString(),
                SourceId = reader["source_id"] as Nullable<Guid>,
                ProjectId = reader["project_id"] as Nullable<Guid>,
                ObjectId = reader["object_id"] as Nullable<Guid>,
                GroupId = reader["group_id"] as Nullable<Guid>,
                InitiatorId = (int)reader["initiator_id"],
                DateCreated = (DateTime)reader["date_created"],
                DateStarted = reader["date_started"] as Nullable<DateTime>,
                DateFinished = reader["date_finished"] as Nullable<DateTime>,
                Handler = reader["handler"] as string,
                TaskData = reader["task_data"] as byte[],
                Additional = reader["additional"] as string,
                Progress = reader["progress"] as string,
                IsCanceled = (bool)reader["is_canceled"]
            };
        }
    }
}

/*
 * Loads one external task by id through the connection pool and maps a result row to
 * DExternalTask; the mapping is public and static, so the group selectors reuse it on their own
 * readers.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class ExternalTaskSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ExternalTaskSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // No connection here; SelectAsync passes the command to the pool together with the
            // delegate that runs it.
            _command = new SQLiteCommand("SELECT * FROM [external_tasks] WHERE id = @id");
            _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DExternalTask> SelectAsync(Guid id)
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command, async () =>
                   {
                       // The value is set inside the delegate, so it is bound only when the pool
                       // runs the query.
                       _paramId.Value = id;
                       using (var reader = await _command.ExecuteReaderAsync())
                       {
                           // No row for the id gives null instead of an exception.
                           if (!await reader.ReadAsync())
                               return null;

                           return FillExternalTask(reader);
                       }
                   });
        }

        public static DExternalTask FillExternalTask(System.Data.Common.DbDataReader reader)
        {
            // Nullable columns use 'as', which turns DBNull into null; id, initiator_id,
            // date_created and is_canceled are cast directly and throw InvalidCastException on
            // NULL. Every listed column is read by name, so the reader must expose all of them.
            var task = new DExternalTask
            {
                Id = (Guid)reader["id"],
                Type = reader["type"] as string,
                SourceId = reader["source_id"] as Guid?,
                ProjectId = reader["project_id"] as Guid?,
                ObjectId = reader["object_id"] as Guid?,
                GroupId = reader["group_id"] as Guid?,
                InitiatorId = (int)reader["initiator_id"],
                DateCreated = (DateTime)reader["date_created"],
                DateStarted = reader["date_started"] as DateTime?,
                DateFinished = reader["date_finished"] as DateTime?,
                Handler = reader["handler"] as string,
                TaskData = reader["task_data"] as byte[],
                Additional = reader["additional"] as string,
                Progress = reader["progress"] as string,
                IsCanceled = (bool)reader["is_canceled"]
            };

            return task;
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}

/*
 * Inserts one notifications row per call. The protobuf-serialized changeset is stored as bytes
 * next to an integer id taken from the userId argument.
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
    public class NotificationInserter : DisposableCommandBase
    {
        private const string COMMAND =
            "INSERT INTO notifications (id, data) VALUES (@id, @data)";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramData;

        public NotificationInserter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter {DbType = DbType.Int32, ParameterName = "@id"};
            _paramData = new NpgsqlParameter {DbType = DbType.Binary, ParameterName = "@data"};

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }


        /// <summary>
        /// The userId becomes the row's id column and the changeset is serialized whole. The row
        /// count returned by the INSERT is not checked.
        /// </summary>
        public async Task InsertAsync(int userId, DNotificationChangeset notification)
        {
            _paramId.Value = userId;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, notification);
                // Rewinds the stream after serialization; ToArray still returns every written
                // byte.
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }
    }
}

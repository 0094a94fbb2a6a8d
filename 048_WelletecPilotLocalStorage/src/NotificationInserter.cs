/*
 * Stores a notification under its Guid id as the ProtoSerializer encoding of its Dto. REPLACE is
 * used, so a row that conflicts on the key is replaced by the new one.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class NotificationInserter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public NotificationInserter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [notifications] (id, data) VALUES (?, ?)" };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };
            _paramData = new SQLiteParameter { DbType = System.Data.DbType.Binary };

            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// The Dto is serialized into an in-memory buffer before the command runs, so a
        /// serialization failure leaves the table untouched. Parameters are bound positionally, id
        /// then data.
        /// </summary>
        public void Insert(INNotification notification)
        {
            _paramIdentity.Value = notification.Id;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, notification.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}

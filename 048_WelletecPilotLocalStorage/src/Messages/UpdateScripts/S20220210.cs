/*
 * Migrates the messages database to version 20220210 in two passes. First it runs
 * S20220210Core.UpdateMessagesAsync over the connection, with MessageSelector.GetMessage as the
 * row reader, and blocks until that finishes. Then it streams every row of unsent_messages,
 * deserializes each blob into a DMessage, and lets DateTimeAnalyzer.SpecifyDateTimeKind adjust its
 * Dto. The re-serialized Dto is then written back to the row with the message's id. Reads and
 * writes share one connection, and each update runs while the reader is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.UpdateScripts;

using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteCommand = System.Data.SQLite.SQLiteCommand;
using SQLiteDataReader = System.Data.SQLite.SQLiteDataReader;
using System.Data.SQLite;
using Welletec.Pilot.LocalStorage.Messages.Database;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    class S20220210 : UpdateDatabaseScript
    {
        public override long Version { get { return 20220210; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            // Blocks on the async core update, so any exception it throws surfaces here and stops
            // the script before the unsent pass.
            S20220210Core.UpdateMessagesAsync(connection, MessageSelector.GetMessage).GetAwaiter().GetResult();

            using (var selector = new UnsentAllMessagesSelector(connection))
            using (var updater = new UnsentMessageUpdater(connection))
            {
                // Select is lazy, so each row is deserialized only when the loop reaches it, and
                // the data reader stays open until the loop ends.
                foreach (var message in selector.Select())
                {
                    DateTimeAnalyzer.SpecifyDateTimeKind(message.Dto);
                    updater.Update(message);
                }
            }
        }

        /// <summary>
        /// Reads only the data column, so each row's id has to come from the deserialized message
        /// itself.
        /// </summary>
        private class UnsentAllMessagesSelector : IDisposable
        {
            private readonly SQLiteCommand _command;

            public UnsentAllMessagesSelector(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "SELECT data FROM [unsent_messages]"
                };
            }

            public IEnumerable<INMessage> Select()
            {
                using (SQLiteDataReader reader = _command.ExecuteReader())
                    while (reader.Read())
                        yield return Deserialize((byte[])reader.GetValue(0));
            }

            private INMessage Deserialize(byte[] bytes)
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                    return ProtoSerializer.Deserialize<DMessage>(ms);
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        /// <summary>
        /// Builds one UPDATE command whose two parameters are reused for every row; Update only
        /// replaces their values before executing.
        /// </summary>
        private class UnsentMessageUpdater : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramId;
            private readonly SQLiteParameter _paramData;

            public UnsentMessageUpdater(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "UPDATE [unsent_messages] SET [data]=@data WHERE [id]=@id"
                };
                _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
                _paramData = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@data" };
                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramData);
            }

            /// <summary>
            /// If no row has a matching id, nothing changes and no error is raised, because the
            /// affected-row count from ExecuteNonQuery is ignored.
            /// </summary>
            public void Update(INMessage message)
            {
                _paramId.Value = message.Id;

                using (MemoryStream ms = new MemoryStream())
                {
                    ProtoSerializer.Serialize(ms, message.Dto);
                    ms.Position = 0;
                    _paramData.Value = ms.ToArray();
                }
                _command.ExecuteNonQuery();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }
    }
}

/*
 * Appends a changeset to [not_applied_changesets] as a single protobuf blob, adding one new row
 * per call. One command and one parameter are reused until Dispose.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class NotAppliedChangesetUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramData;

        public NotAppliedChangesetUpdater(SQLiteConnection connection)
        {
            // Only the data column is written, and the statement is a plain INSERT rather than
            // REPLACE.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "INSERT INTO [not_applied_changesets] (data) VALUES (?)"
            };

            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _command.Parameters.Add(_paramData);
        }

        public void Update(INChangesetData changeset)
        {
            _paramData.Value = Serialize(changeset);
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// This is virtual so a subclass can change the stored form. The base version serializes
        /// the changeset's Dto, which is what NotAppliedChangesetSelector decodes as
        /// DChangesetData.
        /// </summary>
        protected virtual byte[] Serialize(INChangesetData changeset)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, changeset.Dto);
                stream.Position = 0;
                return stream.ToArray();
            }
        }
    }
}

/*
 * Adds a local changeset to localchangesets as its identity plus the ProtoSerializer encoding of
 * its Dto. One prepared command with two positional parameters is reused.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class LocalChangesetInserter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public LocalChangesetInserter(SQLiteConnection connection)
        {
            // Parameters are added in the same order as the ? placeholders: identity first, then
            // data.
            _command = new SQLiteCommand(connection) { CommandText = "INSERT INTO [localchangesets] (identity, data) VALUES (?, ?)" };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };
            _paramData = new SQLiteParameter { DbType = System.Data.DbType.Binary };

            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// Uses plain INSERT rather than REPLACE, so storing an identity a second time is governed
        /// by the table's own constraints. Rewriting an existing row goes through
        /// LocalChangesetUpdater.
        /// </summary>
        public void Insert(INChangesetData changeset)
        {
            _paramIdentity.Value = changeset.Identity;
            _paramData.Value = Serialize(changeset);
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// Virtual so a derived class can change the stored encoding. Only the Dto is serialized.
        /// </summary>
        protected virtual byte[] Serialize(INChangesetData changesetData)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, changesetData.Dto);
                stream.Position = 0;
                return stream.ToArray();
            }
        }
    }
}

/*
 * Rewrites the serialized data of an existing local changeset, matched by identity, using the same
 * Dto encoding as LocalChangesetInserter.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class LocalChangesetUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public LocalChangesetUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "UPDATE [localchangesets] SET [data] = ? WHERE [identity] = ?" };
            _paramData = new SQLiteParameter { DbType = System.Data.DbType.Binary };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };

            // Data is added before identity because the positional ? placeholders are bound in
            // collection order, matching SET [data] = ? WHERE [identity] = ?. The order of the
            // Value assignments in Update does not matter.
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramIdentity);
        }

        /// <summary>
        /// If no row has this identity, nothing changes and no error is raised, because the
        /// affected-row count is ignored.
        /// </summary>
        public void Update(INChangesetData changeset)
        {
            _paramIdentity.Value = changeset.Identity;
            _paramData.Value = Serialize(changeset);
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }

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

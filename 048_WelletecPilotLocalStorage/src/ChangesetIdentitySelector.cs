/*
 * Reads the identity Guid of one changeset from changeset_list by its numeric id.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetIdentitySelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ChangesetIdentitySelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT identity FROM [changeset_list] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Int64 };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// The id is bound through the reused parameter before each execution, and only the first
        /// row is read. Guid.Empty is returned when no row matches, and the reader is closed before
        /// returning.
        /// </summary>
        public Guid Select(long id)
        {
            _paramId.Value = id;

            using (var reader = _command.ExecuteReader())
            {
                return reader.Read() ? reader.GetGuid(0) : Guid.Empty;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}

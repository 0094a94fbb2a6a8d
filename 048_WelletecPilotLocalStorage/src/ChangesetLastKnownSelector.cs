/*
 * Returns the largest id in changeset_list through one command built at construction, or 0 when
 * there is none.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetLastKnownSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public ChangesetLastKnownSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT MAX(id) FROM changeset_list;"
            };
        }


        public long Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                if (!reader.Read())
                    return 0;

                // MAX on an empty table gives one NULL row; the "as long?" cast turns NULL or a
                // non-long value into null, so the result becomes 0.
                return (reader.GetValue(0) as long?).GetValueOrDefault();
            }
        }

        public void Dispose()
        {
            // Only the command is disposed; the connection passed in is left open.
            _command.Dispose();
        }
    }
}

/*
 * Looks up one person by login, matched without regard to case, and returns the decoded DPerson
 * together with the stored password column. A login with no row yields (null, string.Empty) rather
 * than an error. The query runs through the connection pool.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class PersonChecker : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLogin;

        public PersonChecker(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // COLLATE NOCASE folds only ASCII letters, so 'Admin' matches 'admin' but non-ASCII
            // case variants do not. If several rows match, only the first is read.
            _command = new SQLiteCommand { CommandText = "SELECT password, data FROM [people] WHERE login = ? COLLATE NOCASE" };
            _paramLogin = new SQLiteParameter { DbType = DbType.String };
            _command.Parameters.Add(_paramLogin);
        }

        public async Task<(DPerson, string)> SelectAsync(string login)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramLogin.Value = login;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                        return (null, string.Empty);

                    // The data column is checked for NULL before the password is read, and a NULL
                    // payload throws SqlNullValueException.
                    var value = reader.GetValue(1) as byte[];
                    if (value == null)
                        throw new SqlNullValueException();

                    using (var buffer = new MemoryStream(value))
                    {
                        // Column 0 holds the password string, which is returned alongside the
                        // person without being interpreted here.
                        var password = reader.GetString(0);
                        return (ProtoSerializer.Deserialize<DPerson>(buffer), password);
                    }
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}

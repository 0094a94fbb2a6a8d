/*
 * Looks up one person by id and returns the decoded DPerson with the row's password column. An
 * unknown id yields (null, string.Empty), while a row with NULL data throws. The query runs inside
 * the connection pool's callback, which binds the id before opening the reader.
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
    public class PersonFinder : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public PersonFinder(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The id is matched exactly, and only the first row is read.
            _command = new SQLiteCommand { CommandText = "SELECT password, data FROM [people] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = DbType.String };
            _command.Parameters.Add(_paramId);
        }

        public async Task<(DPerson, string)> SelectAsync(int id)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = id;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // Callers can test the DPerson item for null to detect an unknown id.
                    if (!await reader.ReadAsync())
                        return (null, string.Empty);

                    // Data is checked before the password, so a NULL payload throws
                    // SqlNullValueException.
                    var value = reader.GetValue(1) as byte[];
                    if (value == null)
                        throw new SqlNullValueException();

                    using (var buffer = new MemoryStream(value))
                    {
                        // The password string is passed back as stored, with no processing here.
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

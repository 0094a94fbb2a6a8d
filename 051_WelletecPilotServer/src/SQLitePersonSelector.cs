/*
 * Reads people from the people table through the connection pool. Each person is stored as a
 * protobuf blob beside login, password and last_change columns. PersonChecker finds a person by
 * login ignoring case and PersonFinder finds one by id; both return the stored password next to
 * the deserialised DPerson. PersonSelector returns every person, and PersonByLastChangeSelector
 * returns only those changed after a given stamp. Each class owns one prepared command and a
 * parameter it overwrites before every run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class PersonChecker : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLogin;

        public PersonChecker(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // COLLATE NOCASE ignores ASCII letter case, so "Admin" and "admin" match the same row.
            // If several rows match, only the first one read is used.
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
                    // An unknown login yields a null person and an empty password rather than an
                    // exception.
                    if (!await reader.ReadAsync())
                    {
                        return (null, string.Empty);
                    }

                    // Column 1 is data and column 0 is password, following the order in the
                    // SELECT.
                    var serialized = reader.GetValue(1) as byte[];
                    if (serialized == null) throw new SqlNullValueException();
                    using (var stream = new MemoryStream(serialized))
                    {
                        var password = reader.GetString(0);
                        return (ProtoSerializer.Deserialize<DPerson>(stream), password);
                    }
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Returns every stored person in reader order. A NULL data column makes the byte[] cast throw
    /// InvalidCastException.
    /// </summary>
    public class PersonSelector : IPersonSelector, IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public PersonSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Only the data column is read; login, password and last_change are not returned by
            // this selector.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [people]" };
        }

        public async Task<IReadOnlyList<DPerson>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DPerson>();
                    while (await reader.ReadAsync()) result.Add(Deserialize((byte[])reader.GetValue(0)));
                    return result;
                }
            });
        }

        private DPerson Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// The comparison is strictly greater-than. Example: with stored stamps 4, 8 and 15 and
    /// lastKnownChange 8, only the person stamped 15 is returned, so passing the highest stamp
    /// already seen gives just the newer changes.
    /// </summary>
    public class PersonByLastChangeSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLastKnownChange;

        public PersonByLastChangeSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [people] WHERE last_change > @last_known_change" };
            // This is a named parameter, bound through @last_known_change in the query text.
            _paramLastKnownChange = new SQLiteParameter("@last_known_change", DbType.Int64);
            _command.Parameters.Add(_paramLastKnownChange);
        }

        public async Task<IReadOnlyList<DPerson>> SelectAsync(long lastKnownChange)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramLastKnownChange.Value = lastKnownChange;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DPerson>();
                    while (await reader.ReadAsync()) result.Add(Deserialize((byte[])reader.GetValue(0)));

                    return result;
                }
            });
        }

        private DPerson Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }

    }

    /// <summary>
    /// Gives the same result shape as PersonChecker but is keyed on id. No row gives (null,
    /// string.Empty); a row whose data is not a byte array throws SqlNullValueException.
    /// </summary>
    public class PersonFinder : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public PersonFinder(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Password is column 0 and data is column 1, the same layout PersonChecker reads.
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
                    if (!await reader.ReadAsync())
                    {
                        return (null, string.Empty);
                    }

                    var serialized = reader.GetValue(1) as byte[];
                    if (serialized == null) throw new SqlNullValueException();
                    using (var stream = new MemoryStream(serialized))
                    {
                        var password = reader.GetString(0);
                        return (ProtoSerializer.Deserialize<DPerson>(stream), password);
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

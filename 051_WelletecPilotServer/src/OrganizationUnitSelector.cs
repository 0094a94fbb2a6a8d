/*
 * Loads organisation units that are stored as protobuf-serialised blobs in the organisationunits
 * table. Three classes each own one prepared command run through the connection pool. One returns
 * every unit, one returns the units whose last_change is greater than a known value, and one looks
 * up a single unit by id. Each reads only the data column and turns the bytes back into a
 * DOrganisationUnit with ProtoSerializer.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class OrganizationUnitSelector : IOrgUnitsSelector, IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public OrganizationUnitSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [organisationunits]" };
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // Units are added in the order the reader returns them. A NULL data value
                    // makes the byte[] cast throw InvalidCastException rather than being skipped.
                    var result = new List<DOrganisationUnit>();
                    while (await reader.ReadAsync()) result.Add(Deserialize((byte[])reader.GetValue(0)));

                    return result;
                }
            });
        }

        /// <summary>
        /// Wraps one row's blob in a stream so that ProtoSerializer can read it.
        /// </summary>
        private DOrganisationUnit Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Lets a caller fetch only the units changed after a stamp it already holds. The comparison is
    /// strictly greater-than, so a unit stamped exactly lastKnownChange is not returned again.
    /// Example: with stored stamps 5, 9 and 12 and lastKnownChange 9, only the unit stamped 12
    /// comes back.
    /// </summary>
    public class OrganizationUnitByLastChangeSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLastKnownChange;

        public OrganizationUnitByLastChangeSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [organisationunits] WHERE last_change > @lastKnownChange" };
            // This is a named parameter, bound through @lastKnownChange in the query text rather
            // than by position.
            _paramLastKnownChange = new SQLiteParameter("@lastKnownChange", System.Data.DbType.Int64);
            _command.Parameters.Add(_paramLastKnownChange);
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> SelectAsync(long lastKnownChange)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // The value is set inside the delegate, so it is in place when the pool runs the
                // command.
                _paramLastKnownChange.Value = lastKnownChange;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DOrganisationUnit>();
                    while (await reader.ReadAsync()) result.Add(Deserialize((byte[])reader.GetValue(0)));
                    return result;
                }
            });
        }

        private DOrganisationUnit Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Looks up one unit by id. It returns null when no row has that id. It throws
    /// SqlNullValueException when the row exists but its data is not a byte array, whereas the list
    /// selectors fail on their cast instead.
    /// </summary>
    class OrganizationUnitFinder : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public OrganizationUnitFinder(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [organisationunits] WHERE id = ?" };
            // The single ? placeholder is positional, so this one parameter binds to it.
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Int32 };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DOrganisationUnit> FindAsync(int id)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = id;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync()) return null;
                    // The as-cast gives null both for a NULL column and for a value that is not a
                    // byte array, and both cases lead to the throw below.
                    var serialized = reader.GetValue(0) as byte[];
                    if (serialized == null) throw new SqlNullValueException();
                    using (var stream = new MemoryStream(serialized))
                    {
                        return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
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

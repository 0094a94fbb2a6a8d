/*
 * Reads the newest changeset, meaning the one with the highest id, either as a full object or as
 * its id alone. The two commands are built once on the shared connection, and Dispose releases
 * both of them.
 */
using System;
using Npgsql;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    public class LastChangesetSelector : IDisposable
    {
        private readonly NpgsqlCommand _lastChangesetCommand;
        private readonly NpgsqlCommand _lastChangesetIdCommand;
        public LastChangesetSelector(NpgsqlConnection connection)
        {
            _lastChangesetCommand = new NpgsqlCommand() { Connection = connection, CommandText = "SELECT data, id FROM changesets order by id desc limit 1" };
            _lastChangesetIdCommand = new NpgsqlCommand() { Connection = connection, CommandText = "SELECT MAX(id) FROM changesets" };
        }

        /// <summary>
        /// Returns null when the changesets table has no rows.
        /// </summary>
        public async Task<DChangeset> SelectAsync()
        {
            using (var reader = await _lastChangesetCommand.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {                    
                    // The id is given by the database after the blob is written, so it comes from
                    // its column; Identity comes from the blob.
                    var changeset = ChangesetSelector.Deserialize((byte[])reader.GetValue(0));
                    changeset.Id = reader.GetInt64(1);
                    return changeset;
                }
                return null;
            }
        }

        /// <summary>
        /// MAX over an empty table returns one row holding NULL, so the DBNull check turns that
        /// case into -1; with ids 1 to 42 present, the result is 42.
        /// </summary>
        public async Task<long> SelectIdAsync()
        {          
            using (var reader = await _lastChangesetIdCommand.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync() && !await reader.IsDBNullAsync(0))
                {
                    return reader.GetInt64(0);                    
                }
                return -1;
            }
        }       

        public void Dispose()
        {
            _lastChangesetCommand.Dispose();
            _lastChangesetIdCommand.Dispose();
        }
    }
}

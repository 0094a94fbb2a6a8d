/*
 * Inserts a changeset row holding its Guid identity and a protobuf-serialized copy of the object,
 * then returns the database-generated id. The command and both parameters are built once and
 * reused, and each call only overwrites the parameter values.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChangesetCreator : DisposableCommandBase
    {
        /// <summary>
        /// RETURNING id makes the insert yield the generated key as a single scalar, which
        /// ExecuteScalarAsync reads.
        /// </summary>
        private const string COMMAND = @"INSERT INTO changesets (identity, data) VALUES (@identity, @data) RETURNING id";

        private readonly NpgsqlParameter _paramIdentity;
        private readonly NpgsqlParameter _paramData;

        public ChangesetCreator(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramIdentity = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@identity"
            };
            _paramData = new NpgsqlParameter
            {
                DbType = DbType.Binary,
                ParameterName = "@data"
            };

            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        public async Task<long> CreateAsync(DChangeset changeset)
        {
            try
            {
                _paramIdentity.Value = changeset.Identity;

                using (var memStream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(memStream, changeset);
                    memStream.Position = 0;
                    _paramData.Value = memStream.ToArray();
                }

                var identity = await _command.ExecuteScalarAsync();
                // The scalar is converted to long and stored on the changeset, so the caller's
                // object also carries its new key.
                changeset.Id = Convert.ToInt64(identity);
                return changeset.Id;

            }
            catch (Exception ex)
            {
                // Failures are written to the console and then rethrown unchanged, so callers
                // still receive the original exception.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}

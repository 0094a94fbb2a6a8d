/*
 * Schema version 20260417 step that gives objects.last_change a default of 0 and turns existing -1
 * values into 0. UpdateAsync first asks IsDefaultZeroAsync whether the column default already
 * reads as zero, and stops if it does. Otherwise it changes the default and then rewrites the
 * rows, each with a 600-second timeout.
 */
using System.Threading.Tasks;
using Npgsql;
using System;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260417_LastChange0 : DatabaseUpdateScript
    {
        public const string COMMAND =
            "ALTER TABLE objects \r\nALTER COLUMN last_change SET DEFAULT 0;";

        public const string UPDATE_COMMAND =
            @"update objects set last_change = 0 where last_change = -1";

        public override int PragmaToVersion => 20260417;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            if (await IsDefaultZeroAsync(connection))
                return;

            using (var command = new NpgsqlCommand(COMMAND, connection))
            {
                command.CommandTimeout = 600;
                await command.ExecuteNonQueryAsync();
            }

            using (var command = new NpgsqlCommand(UPDATE_COMMAND, connection))
            {
                command.CommandTimeout = 600;
                await command.ExecuteNonQueryAsync();
            }

        }

        /// <summary>
        /// Reads the column default text from information_schema. It counts as zero when it is
        /// exactly "0" or contains "0::integer" or "0::int"; a null default gives false.
        /// </summary>
        public async Task<bool> IsDefaultZeroAsync(NpgsqlConnection connection)
        {
            var sql = "\r\n            SELECT column_default\r\n            FROM information_schema.columns\r\n            WHERE table_name = 'objects'\r\n              AND column_name = 'last_change'\r\n            ";

            using var cmd = new NpgsqlCommand(sql, connection);
            var result = await cmd.ExecuteScalarAsync();

            return result != null &&
                   (result.ToString() == "0" || result.ToString().Contains("0::integer") || result.ToString().Contains("0::int"));
        }

    }
}

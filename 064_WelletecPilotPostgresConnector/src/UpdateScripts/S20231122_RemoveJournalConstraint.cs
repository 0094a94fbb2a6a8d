/*
 * Drops the foreign key fk_user_actions_objects from user_actions through a nested command class
 * that executes the fixed statement once.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

// from SQLiteConnector: (20231122) SQLiteServer issue: remove ON DELETE CASCADE, drop without creating
internal class S20231122_RemoveJournalConstraint : DatabaseUpdateScript
{
    /// <summary>
    /// This statement has no IF EXISTS, so PostgreSQL raises an error when it runs against a table
    /// where the constraint is already gone.
    /// </summary>
    private const string COMMAND = "ALTER TABLE user_actions drop CONSTRAINT fk_user_actions_objects;";
    public override int PragmaToVersion => 20231122;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using var command = new UpdateCommand(connection);
        await command.ExecuteAsync();
    }

    public class UpdateCommand : DisposableCommandBase
    {
        public UpdateCommand(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        public async Task ExecuteAsync()
        {
            await _command.ExecuteNonQueryAsync();
        }
    }
}

/*
 * Creates the third_party_info table in the messages database, keyed by a unique text value and
 * referencing a message id in the messages table. IF NOT EXISTS lets it run on a database that
 * already has the table.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20221021 : DatabaseUpdateScript
{
    private const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [third_party_info](
  [third_party_info] TEXT PRIMARY KEY NOT NULL UNIQUE, 
  [messageId] UNIQUEIDENTIFIER NOT NULL REFERENCES [messages]([id]));
";

    public override int PragmaToVersion => 20221021;

    public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
    {
        using var createCommand = new SQLiteCommand(CREATE_TABLE_SCRIPT, messagesConnection);
        createCommand.CommandType = System.Data.CommandType.Text;
        await createCommand.ExecuteNonQueryAsync();
    }
}

/*
 * Creates the journal database schema: the user_actions table with indexes on person, date and
 * event kind, and a databaseid table. It runs only through UpdateJournalAsync on the journal
 * connection. The CREATE statements have no IF NOT EXISTS, so the script expects a journal where
 * these tables do not exist yet.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
	internal class S20190227 : DatabaseUpdateScript
	{
		private const string CREATE_TABLES_SCRIPT =
			@"CREATE TABLE [user_actions](
	[id] INTEGER PRIMARY KEY,
	[person_id] INTERGER NOT NULL,
	[ip] NVARCHAR[40] NOT NULL,
	[server_date_time] DATETIME NOT NULL,
	[changeset_id] UNIQUEIDENTIFIER NOT NULL,
	[event_kind] INTEGER NOT NULL,
    [object_id] UNIQUEIDENTIFIER NOT NULL,
    [object_type] INTEGER NOT NULL,
	[object_title]	NVARCHAR[150],
	[additional_info] BLOB,
	[error_string] NVARCHAR[500]
);

CREATE INDEX [ix_user_actions_person] ON [user_actions] (person_id);
CREATE INDEX [ix_user_actions_date] ON [user_actions] (server_date_time);
CREATE INDEX [ix_user_actions_event_kind] ON [user_actions] (event_kind);

CREATE TABLE [databaseid](
    [id] INTEGER PRIMARY KEY,
[data] GUID, session_id GUID
);";
		public const int JOURNAL_START_VERSION = 20190227;

		public override int PragmaToVersion => JOURNAL_START_VERSION;

		public override async Task UpdateJournalAsync(SQLiteConnection journalConnection)
		{
			await ExecuteSqlAsync(journalConnection, CREATE_TABLES_SCRIPT);
		}
	}
}

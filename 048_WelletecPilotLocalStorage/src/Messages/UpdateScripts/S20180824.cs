using Welletec.Pilot.LocalStorage.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    /// <summary>
    /// Adds the queue of messages written here and not yet accepted by the server (protobuf
    /// bytes of each message).
    /// </summary>
    class S20180824 : UpdateDatabaseScript
    {
        public override long Version => 20180824;

        protected override string Script => @"
        CREATE TABLE IF NOT EXISTS [unsent_messages] (
          [id] UNIQUEIDENTIFIER PRIMARY KEY,
          [data] BLOB NOT NULL);";
    }
}

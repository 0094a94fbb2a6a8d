using Welletec.Pilot.LocalStorage.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    /// <summary>
    /// Marks unsent messages the server refused: they stay in the queue, are no longer sent and are
    /// shown as rejected.
    /// </summary>
    class S20201021 : UpdateDatabaseScript
    {
        public override long Version => 20201021;

        protected override string Script => @"
        ALTER TABLE [unsent_messages] ADD [is_rejected] BOOLEAN DEFAULT 0 NOT NULL;";
    }
}

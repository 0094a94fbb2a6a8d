using Welletec.Pilot.LocalStorage.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    /// <summary>
    /// The server's S20200820 merged the task chats of each object into one object chat whose id
    /// is the object's id, moving their members and messages. The client's cache still holds the
    /// old chats, so the cached chats, members, relations and messages are dropped and load again
    /// from the server; the queue of unsent messages is kept.
    /// </summary>
    class S20200820 : UpdateDatabaseScript
    {
        public override long Version => 20200820;

        protected override string Script => @"
        DELETE FROM [relations];
        DELETE FROM [chat_members];
        DELETE FROM [messages] WHERE [id] NOT IN (SELECT [id] FROM [unsent_messages]);
        DELETE FROM [chats];";
    }
}

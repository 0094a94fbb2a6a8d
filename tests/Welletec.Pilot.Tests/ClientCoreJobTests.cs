using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The synchronization state the client core shows for an object while its changes upload
    /// (062 SyncStateProvider, fed by the upload queue's events).
    /// </summary>
    public sealed class ClientCoreSyncStateTests
    {
        private static DChangesetData ChangesetOf(params DObject[] objects)
        {
            var changeset = new DChangesetData { Identity = Guid.NewGuid() };
            foreach (var obj in objects)
                changeset.Changes.Add(new DChange(null, obj));
            return changeset;
        }

        [Fact]
        public void An_object_stays_pending_until_its_last_changeset_is_uploaded_and_a_failed_one_shows_until_retried()
        {
            var provider = new SyncStateProvider(new DataProviderListenerAggregator());
            var obj = new DObject { Id = Guid.NewGuid() };
            var other = new DObject { Id = Guid.NewGuid() };
            var first = ChangesetOf(obj, other);
            var second = ChangesetOf(obj);
            provider.RegisterChangeset(first);
            provider.RegisterChangeset(second);

            provider.OnChangesetError(second.Identity, new InvalidOperationException());
            Assert.Equal(SynchronizationState.SynchronizationAborted, provider.GetSyncState(obj.Id));
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, provider.GetSyncState(other.Id));

            provider.OnChangesetRetry(second.Identity);
            provider.OnChangesetCompleted(first.Identity);
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, provider.GetSyncState(obj.Id));
            Assert.Equal(SynchronizationState.Synchronized, provider.GetSyncState(other.Id));

            provider.OnChangesetCompleted(second.Identity);
            Assert.Equal(SynchronizationState.Synchronized, provider.GetSyncState(obj.Id));
        }
    }
    /// <summary>
    /// The client's chats cache (048 MessagesStorage in the messages database the connector opens
    /// and upgrades): the unread counters the server sends are kept, a chat change of another
    /// kind leaves them alone, and a delivered and a read message move them.
    /// </summary>
    public sealed class ClientCoreMessagesStorageTests
    {
        [Fact]
        public void Chat_unread_counters_follow_the_server_and_delivered_and_read_messages()
        {
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".messages.db");
            using (var connector = new MessagesStorageConnector(file))
            {
                var storage = connector.MessageStorage;
                var chat = new DChatInfo { Chat = new DChat { Id = Guid.NewGuid(), Name = "Project", Type = ChatKind.Group, CreationDateUtc = DateTime.UtcNow }, UnreadMessagesNumber = 1 };
                storage.UpdateChatInfo(chat, withUnreadCount: true);
                chat.UnreadMessagesNumber = 0;
                storage.UpdateChatInfo(chat);
                Assert.Equal(1, storage.LoadChat(chat.Chat.Id).UnreadMessagesNumber);

                var text = new DMessage { Id = Guid.NewGuid(), ChatId = chat.Chat.Id, CreatorId = 7, Type = MessageType.TextMessage, LocalDate = DateTime.UtcNow, ServerDate = DateTime.UtcNow };
                storage.AddMessage(text);
                storage.IncrementUnreadCountAndUpdate(text, isMention: true);
                var loaded = storage.LoadChat(chat.Chat.Id);
                Assert.Equal(2, loaded.UnreadMessagesNumber);
                Assert.Equal(1, loaded.UnreadMentionsNumber);

                var read = new DMessage { Id = Guid.NewGuid(), ChatId = chat.Chat.Id, CreatorId = 1, Type = MessageType.MessageRead, RelatedMessageId = text.Id, LocalDate = DateTime.UtcNow };
                storage.DecrementUnreadCountAndUpdate(read, isMention: true);
                Assert.Equal(0, storage.LoadChat(chat.Chat.Id).UnreadMentionsNumber);
                Assert.Equal(text.Id, storage.LoadFirstUnreadMessage(chat.Chat.Id, 1).Id);
                storage.DropUnreadCountAndUpdate(read);
                storage.DecrementUnreadCountAndUpdate(read, isMention: false);
                Assert.Equal(0, storage.LoadChat(chat.Chat.Id).UnreadMessagesNumber);
                Assert.Equal(1, storage.GetAllTextMessagesCount());
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.VirtualFileSystem.Utils;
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

    /// <summary>
    /// The client job through the client core as the programs join it (048 Context, 062
    /// ProjectionsRepository over its data provider) against the server as the daemon builds it.
    /// </summary>
    public sealed class ClientCoreJobTests : ServerTestBase
    {
        private sealed class Client : IExceptionListener, IDatabaseListener, ISyncListener, IConnectionSettingsStore, IDisposable
        {
            public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
            public readonly ConnectionListener Connection = new ConnectionListener();
            public readonly DataProviderListenerAggregator Listeners = new DataProviderListenerAggregator();
            public readonly TaskCompletionSource<ProjectionsRepository.ProjectionsRepository> Repository =
                new TaskCompletionSource<ProjectionsRepository.ProjectionsRepository>(TaskCreationOptions.RunContinuationsAsynchronously);
            public Context Context;

            public bool HandleError(Exception ex) { Errors.Enqueue(ex); return true; }
            public void Updating() { }
            public void Ready() { }
            public void Error(Exception exception) => Errors.Enqueue(exception);
            public void AddSyncObject(Guid id, string title) { }
            public void RemoveSyncObject(Guid id) { }
            public ConnectionParams ConnectionSettings { get; set; }
            public Tokens Tokens { get; set; }
            public string GetConnectionString() => null;

            // As LinuxContextWrapper.BuildContext (006) builds the context and, once it is
            // initialized, the repository.
            public void Build(string url, string password, string cacheFile)
            {
                var syncState = new SyncStateProviderThreadSafe(new SyncStateProvider(Listeners));
                var messagesListeners = new MessagesProviderListenerAggregator();
                var dispatcher = new DummyDispatcher();
                Context = new Context(LicenseCodes.PILOT_ENTERPRISE);
                Context.Build(Connection, ConnectionCredentials.GetConnectionCredentials(url, PersonLogin, password.ConvertToSecureString()),
                    RemoteDatabaseIdResolverFactory.Instance, new LocalCacheDatabaseResolver(cacheFile), null, this, this, Listeners,
                    messagesListeners, this, syncState, isOnline =>
                    {
                        var queue = new StorageQueue();
                        var repository = new ProjectionsRepository.ProjectionsRepository(Context.DataProvider, dispatcher, syncState,
                            Context.MessagesProvider, new DummyChangeProcessor(), Context.SubscriptionManager, queue, new ContextThreadDispatcherAdapter(queue));
                        Listeners.AddListener(repository);
                        messagesListeners.AddListener(repository);
                        repository.Initialize();
                        Repository.SetResult(repository);
                    }, new DefaultChunkSizeStrategy(), null, this, null, CallServiceDecorator.Undecorated, new ExtensionsReloader(), false, 500);
            }

            public void Dispose() => Context?.Dispose();
        }

        // Stands for 079's PrioritizedQueue, which LinuxContextWrapper uses and which is not in the
        // build yet: the repository's storage actions on one thread, in arrival order.
        private sealed class StorageQueue : IPrioritizedQueue
        {
            private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();
            private readonly Thread _thread;

            public StorageQueue()
            {
                _thread = new Thread(() => { foreach (var action in _actions.GetConsumingEnumerable()) action(); }) { IsBackground = true };
                _thread.Start();
            }

            public int ThreadId => _thread.ManagedThreadId;
            public void BeginInvoke(Action action, int priority) => _actions.Add(action);
            public void Invoke(Action action, int priority)
            {
                if (Environment.CurrentManagedThreadId == ThreadId) { action(); return; }
                using var done = new ManualResetEventSlim();
                _actions.Add(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
            public void Dispose() => _actions.CompleteAdding();
        }

        private static async Task Until(Func<bool> condition, string what)
        {
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition(), what);
        }

        private string CacheFile => Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp");

        [Fact]
        public async Task The_client_core_connects_loads_the_tree_and_uploads_a_new_project_the_server_keeps()
        {
            var person = await CreateDatabaseWithPersonAsync();
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            using var client = new Client();
            client.Build($"{_url}/{Database}", PersonPassword, CacheFile);
            var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => repository.IsInitialized, "the repository is initialized");
            Assert.True(client.Connection.IsOnline);

            var root = repository.GetObjects(new[] { DObject.RootId }).Single();
            await Until(() => root.DataState == DataState.Loaded, "the root is loaded");
            var (created, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Project A");
            var identity = repository.Apply(changeset.Changes, "new project");
            Assert.NotEqual(Guid.Empty, identity);
            Assert.Equal("Project A", repository.GetCachedObject(created.Id).Attributes["$Title"].StrValue);

            // Uploaded: the server's version (with its changeset number) replaces the local one.
            await Until(() => repository.GetCachedObject(created.Id).LastChange > 0
                && repository.GetSynchronizationState(created.Id) == SynchronizationState.Synchronized, "the server saved the project");
            Assert.Contains(repository.GetCachedObject(DObject.RootId).Children, c => c.ObjectId == created.Id);
            Assert.Empty(client.Errors);

            var other = await ConnectAsync();
            await other.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), null);
            var loaded = (await other.GetServerAsyncApi().GetObjectsAsync(new[] { created.Id })).Single();
            Assert.Equal("Project A", loaded.Attributes["$Title"].StrValue);
        }
    }
}

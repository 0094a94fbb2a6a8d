/*
 * Exercises the client core at several levels, from single components up to a whole client working
 * against a running server. SyncStateProvider, ProjectionsRepositoryLocalChanges,
 * SearchResultKeeper and MessagesStorage are driven directly with hand-built changesets, search
 * results and messages. ClientCoreJobTests builds a Context and a ProjectionsRepository through
 * its Client helper, then uses Until to wait for initialization and loading. It applies changes
 * and checks them against what a separate server session loads. ClientCoreConnectOrderTests
 * replaces the server API, listeners and local storage with Fake proxies that record call names,
 * so the order of calls during RemoteStorageConnector.Connect can be asserted.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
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
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Utils;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using VirtualDriveThreadProfiler = Welletec.Pilot.Client.ProjectFiles.VirtualDriveThreadProfiler;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The synchronization state the client core shows for an object while its changes upload
    /// (062 SyncStateProvider, fed by the upload queue's events).
    /// </summary>
    public sealed class ClientCoreSyncStateTests
    {
        /// <summary>
        /// Each object becomes a creation change (old state null) in a changeset with a new
        /// identity.
        /// </summary>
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

            // obj is in both changesets, other only in the first. The failed second changeset
            // marks obj as SynchronizationAborted, while other still waits on the first changeset.
            provider.OnChangesetError(second.Identity, new InvalidOperationException());
            Assert.Equal(SynchronizationState.SynchronizationAborted, provider.GetSyncState(obj.Id));
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, provider.GetSyncState(other.Id));

            // After the retry and the first upload: obj waits on the still pending second
            // changeset, and other, with no changeset left, is Synchronized.
            provider.OnChangesetRetry(second.Identity);
            provider.OnChangesetCompleted(first.Identity);
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, provider.GetSyncState(obj.Id));
            Assert.Equal(SynchronizationState.Synchronized, provider.GetSyncState(other.Id));

            // With its last changeset uploaded, obj becomes Synchronized too.
            provider.OnChangesetCompleted(second.Identity);
            Assert.Equal(SynchronizationState.Synchronized, provider.GetSyncState(obj.Id));
        }
    }
    /// <summary>
    /// The client core's overlay of pending local changes (062 ProjectionsRepositoryLocalChanges)
    /// and its merge of local and remote search results (062 SearchResultKeeper).
    /// </summary>
    public sealed class ClientCoreLocalChangesAndSearchTests
    {
        /// <summary>
        /// Keeps only the ids from the last search result update. No dispatcher is given, so the
        /// keeper has none to use.
        /// </summary>
        private sealed class Found : ISearchListener
        {
            public IContextThreadDispatcher Dispatcher => null;
            public Guid[] Last;
            public void UpdateSearchResult(Guid searchDefinitionId, System.Collections.Generic.IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind) => Last = found.ToArray();
        }

        [Fact]
        public void A_changeset_saved_again_without_an_object_no_longer_shows_that_object()
        {
            var changes = new ProjectionsRepositoryLocalChanges();
            var kept = new DObject { Id = Guid.NewGuid() };
            var dropped = new DObject { Id = Guid.NewGuid() };
            var first = new DChangesetData { Identity = Guid.NewGuid() };
            first.Changes.Add(new DChange(null, kept));
            first.Changes.Add(new DChange(null, dropped));
            changes.AddChangeset(first);
            // A changeset saved again under the same Identity replaces the earlier content, which
            // now holds only kept.
            var again = new DChangesetData { Identity = first.Identity };
            again.Changes.Add(new DChange(null, kept));
            changes.AddChangeset(again);

            // With no base object and a loader that returns null, an object that is no longer in
            // any pending change comes back null. The kept object still comes from the overlay.
            Assert.Null(changes.ApplyChanges(dropped.Id, null, _ => null));
            Assert.Equal(kept.Id, changes.ApplyChanges(kept.Id, null, _ => null).Id);
        }

        [Fact]
        public void An_id_both_searches_found_stays_when_only_one_of_them_drops_it()
        {
            var listener = new Found();
            var keeper = new SearchResultKeeper(listener);
            var definition = Guid.NewGuid();
            var both = Guid.NewGuid();
            // The local and remote results both contain the id. The third update empties only the
            // local result, so the merged result still has it from the remote side.
            keeper.UpdateLocalSearchResult(new DSearchResult { SearchDefinitionId = definition, Found = new[] { both }, TotalResults = 1 });
            keeper.UpdateRemoteSearchResult(new DSearchResult { SearchDefinitionId = definition, Found = new[] { both }, TotalResults = 1 });
            keeper.UpdateLocalSearchResult(new DSearchResult { SearchDefinitionId = definition, Found = new Guid[0], TotalResults = 0 });

            Assert.Equal(new[] { both }, listener.Last);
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
                // With withUnreadCount the server's count of 1 is stored. The plain update below
                // keeps that stored count, even though the object now says 0.
                storage.UpdateChatInfo(chat, withUnreadCount: true);
                chat.UnreadMessagesNumber = 0;
                storage.UpdateChatInfo(chat);
                Assert.Equal(1, storage.LoadChat(chat.Chat.Id).UnreadMessagesNumber);

                var text = new DMessage { Id = Guid.NewGuid(), ChatId = chat.Chat.Id, CreatorId = 7, Type = MessageType.TextMessage, LocalDate = DateTime.UtcNow, ServerDate = DateTime.UtcNow };
                storage.AddMessage(text);
                // Counted as a mention: unread messages go from 1 to 2, and unread mentions from 0
                // to 1.
                storage.IncrementUnreadCountAndUpdate(text, isMention: true);
                var loaded = storage.LoadChat(chat.Chat.Id);
                Assert.Equal(2, loaded.UnreadMessagesNumber);
                Assert.Equal(1, loaded.UnreadMentionsNumber);

                var read = new DMessage { Id = Guid.NewGuid(), ChatId = chat.Chat.Id, CreatorId = 1, Type = MessageType.MessageRead, RelatedMessageId = text.Id, LocalDate = DateTime.UtcNow };
                // A read receipt counted as a mention brings mentions back to 0. The text message
                // stays the first unread message of the chat.
                storage.DecrementUnreadCountAndUpdate(read, isMention: true);
                Assert.Equal(0, storage.LoadChat(chat.Chat.Id).UnreadMentionsNumber);
                Assert.Equal(text.Id, storage.LoadFirstUnreadMessage(chat.Chat.Id, 1).Id);
                // After DropUnreadCountAndUpdate and a non-mention decrement, the unread count is
                // 0.
                storage.DropUnreadCountAndUpdate(read);
                storage.DecrementUnreadCountAndUpdate(read, isMention: false);
                Assert.Equal(0, storage.LoadChat(chat.Chat.Id).UnreadMessagesNumber);
                // Only the text message was added, so the count is 1; the read receipt was only
                // passed to the counter methods.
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
        /// <summary>
        /// Plays the program's exception, database, sync and settings-store roles. Errors reported
        /// by the core collect in Errors, Connection reports whether the client is online, and
        /// Repository completes when the context's callback builds the repository.
        /// </summary>
        internal sealed class Client : IExceptionListener, IDatabaseListener, ISyncListener, IConnectionSettingsStore, IDisposable
        {
            public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
            public readonly ConnectionListener Connection = new ConnectionListener();
            public readonly DataProviderListenerAggregator Listeners = new DataProviderListenerAggregator();
            /// <summary>
            /// RunContinuationsAsynchronously keeps test code awaiting this task from running
            /// inline on the thread that calls SetResult inside the context's callback.
            /// </summary>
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
                // The context is created with the enterprise licence code from LicenseCodes.
                Context = new Context(LicenseCodes.PILOT_ENTERPRISE);
                Context.Build(Connection, ConnectionCredentials.GetConnectionCredentials(url, PersonLogin, password.ConvertToSecureString()),
                    RemoteDatabaseIdResolverFactory.Instance, new LocalCacheDatabaseResolver(cacheFile), null, this, this, Listeners,
                    messagesListeners, this, syncState, isOnline =>
                    {
                        // The repository is built over the context's data provider, messages
                        // provider and subscription manager, and uses this queue for dispatching.
                        // It is added as a data and messages listener before Initialize, then
                        // published through Repository. SetResult throws if the callback runs a
                        // second time on the same Client.
                        var queue = new PrioritizedQueue(this, new VirtualDriveThreadProfiler());
                        var repository = new ProjectionsRepository.ProjectionsRepository(Context.DataProvider, dispatcher, syncState,
                            Context.MessagesProvider, new DummyChangeProcessor(), Context.SubscriptionManager, queue, new ContextThreadDispatcherAdapter(queue));
                        Listeners.AddListener(repository);
                        messagesListeners.AddListener(repository);
                        repository.Initialize();
                        Repository.SetResult(repository);
                    }, new DefaultChunkSizeStrategy(), null, this, null, CallServiceDecorator.Undecorated, new ExtensionsReloader(), false, 500);
            }

            /// <summary>
            /// Disposes only a context that Build created.
            /// </summary>
            public void Dispose() => Context?.Dispose();
        }

        /// <summary>
        /// Polls up to 300 times every 100 ms (about 30 seconds). The final check runs even when
        /// the loop ran out, so a condition that became true during the last delay still passes.
        /// </summary>
        private static async Task Until(Func<bool> condition, string what)
        {
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition(), what);
        }

        /// <summary>
        /// Every read gives a new file name, so a test that must reopen the same cache keeps the
        /// value in a variable.
        /// </summary>
        private string CacheFile => Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp");

        /// <summary>
        /// Creates the database and person unless a person is given. It then waits up to 30 seconds
        /// for the repository (WaitAsync throws TimeoutException after that), then for its
        /// initialization, then for the root object to load.
        /// </summary>
        private async Task<(DPerson, Client, ProjectionsRepository.ProjectionsRepository, IObject)> StartAsync(string cacheFile = null, DPerson person = null)
        {
            person ??= await CreateDatabaseWithPersonAsync();
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            var client = new Client();
            client.Build($"{_url}/{Database}", PersonPassword, cacheFile ?? CacheFile);
            var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => repository.IsInitialized, "the repository is initialized");
            var root = repository.GetObjects(new[] { DObject.RootId }).Single();
            await Until(() => root.DataState == DataState.Loaded, "the root is loaded");
            return (person, client, repository, root);
        }

        private async Task<DObject> LoadFromServerAsync(Guid id)
        {
            // A client identity of its own: the server releases an older session of the same
            // identity and licence type, which would be the client core's.
            var other = await ConnectAsync();
            await other.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), new SelfIdentity { Id = "reader" });
            // SingleOrDefault gives null when the server has no such object, which is how the
            // tests show a change was never uploaded.
            return (await other.GetServerAsyncApi().GetObjectsAsync(new[] { id })).SingleOrDefault();
        }

        /// <summary>
        /// LastChange above 0 marks the server's version, and the state must also be Synchronized,
        /// so a local copy still waiting to upload does not count.
        /// </summary>
        private static bool Saved(ProjectionsRepository.ProjectionsRepository repository, Guid id) =>
            repository.GetCachedObject(id).LastChange > 0 && repository.GetSynchronizationState(id) == SynchronizationState.Synchronized;

        [Fact]
        public async Task The_client_core_connects_loads_the_tree_and_uploads_a_new_project_the_server_keeps()
        {
            var (person, client, repository, root) = await StartAsync();
            using var disposeClient = client;
            Assert.True(client.Connection.IsOnline);

            var (created, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Project A");
            // Apply returns a non-empty changeset identity, and the local cache shows the new
            // title at once, before any upload.
            var identity = repository.Apply(changeset.Changes, "new project");
            Assert.NotEqual(Guid.Empty, identity);
            Assert.Equal("Project A", repository.GetCachedObject(created.Id).Attributes["$Title"].StrValue);

            // Uploaded: the server's version (with its changeset number) replaces the local one.
            await Until(() => Saved(repository, created.Id), "the server saved the project");
            Assert.Contains(repository.GetCachedObject(DObject.RootId).Children, c => c.ObjectId == created.Id);
            Assert.Empty(client.Errors);
            Assert.Equal("Project A", (await LoadFromServerAsync(created.Id)).Attributes["$Title"].StrValue);
        }

        [Fact]
        public async Task A_person_who_did_not_delete_an_object_gets_no_rights_to_it_in_the_recycle_bin()
        {
            var (person, client, repository, root) = await StartAsync();
            using var disposeClient = client;
            var (created, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Deleted project");
            repository.Apply(changeset.Changes, "new project");
            var deleted = created.Clone();
            // The person moves the project to the recycle bin, and the change is applied locally.
            deleted.StateInfo.SetState(ObjectState.InRecycleBin, person.Id, 1);
            repository.Apply(new[] { new DChange(created, deleted) }, "delete");
            var node = repository.GetCachedObject(created.Id);
            Assert.Equal(ObjectState.InRecycleBin, node.StateInfo.State);

            // A different person id, holding other positions and units, who did not delete the
            // object: the computed access is None.
            var other = new DPerson { Id = person.Id + 100 };
            other.Positions.Add(2);
            other.AllOrgUnits.Add(2);
            Assert.Equal(AccessLevel.None, node.CalcAccess(repository, other));
        }

        [Fact]
        public async Task A_change_made_offline_is_kept_in_the_cache_and_uploaded_when_the_client_is_back_online()
        {
            var cacheFile = CacheFile;
            var (person, client, repository, root) = await StartAsync(cacheFile);
            // The connection is broken and the test waits until it is offline. The change made now
            // has nowhere to upload, so after 1.5 seconds it still awaits synchronization and the
            // server has no such object.
            client.Context.BreakConnection();
            await Until(() => !client.Connection.IsOnline, "the client is offline");
            var (created, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Offline project");
            repository.Apply(changeset.Changes, "offline");
            await Task.Delay(1500);
            Assert.Equal(SynchronizationState.AwaitingForSynchronization, repository.GetSynchronizationState(created.Id));
            Assert.Null(await LoadFromServerAsync(created.Id));
            // Disposing the client leaves the cache file in place for the next start.
            client.Dispose();

            // The client starts again on the same cache, online this time.
            var (_, again, repositoryAgain, _) = await StartAsync(cacheFile, person);
            using var disposeAgain = again;
            Assert.Equal("Offline project", repositoryAgain.GetObjects(new[] { created.Id }).Single().Attributes["$Title"].StrValue);
            await Until(() => Saved(repositoryAgain, created.Id), "the kept change is uploaded");
            Assert.Equal("Offline project", (await LoadFromServerAsync(created.Id)).Attributes["$Title"].StrValue);
        }

        [Fact]
        public async Task A_change_the_server_refuses_shows_aborted_and_discarding_it_drops_the_object()
        {
            var (person, client, repository, root) = await StartAsync();
            using var disposeClient = client;
            var (created, _) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Orphan");
            // A random parent id names no object the server has, so the server refuses the upload,
            // while the local cache still shows the object.
            created.ParentId = Guid.NewGuid();
            var identity = repository.Apply(new[] { new DChange(null, created) }, "orphan");

            await Until(() => repository.GetSynchronizationState(created.Id) == SynchronizationState.SynchronizationAborted, "the server refuses the change");
            Assert.Equal("Orphan", repository.GetCachedObject(created.Id).Attributes["$Title"].StrValue);

            // Discarding by the identity Apply returned removes the object locally (NonExistent)
            // and clears its aborted state back to Synchronized.
            repository.DiscardChanges(identity);
            await Until(() => repository.GetCachedObject(created.Id).DataState == DataState.NonExistent, "the discarded object is gone");
            Assert.Equal(SynchronizationState.Synchronized, repository.GetSynchronizationState(created.Id));
            Assert.Null(await LoadFromServerAsync(created.Id));
        }

        [Fact]
        public async Task Without_the_server_the_client_core_starts_from_the_cache_of_an_earlier_session()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var admin = await LoginAdministratorAsync();
            var databaseId = (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == Database).Id;
            // The cache file is named after the database id, and the same file is given again to
            // the offline start below.
            var cacheFile = Path.Combine(_folder, "Cache", databaseId + ".dbp");
            var (_, client, repository, root) = await StartAsync(cacheFile, person);
            var (created, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Cached project");
            repository.Apply(changeset.Changes, "cached");
            await Until(() => Saved(repository, created.Id), "the project is saved");
            client.Dispose();

            // Nothing listens at this address: the context opens the cache the resolver remembers.
            using var offline = new Client();
            offline.Build($"http://127.0.0.1:{FreePort()}/{Database}", PersonPassword, cacheFile);
            var cached = await offline.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => cached.IsInitialized, "the repository is initialized from the cache");
            Assert.False(offline.Connection.IsOnline);
            // The current person is read from the cache, since the offline client never reached
            // the server.
            Assert.Equal("Ivanov", cached.CurrentPerson().DisplayName);
            var project = cached.GetObjects(new[] { created.Id }).Single();
            await Until(() => project.DataState == DataState.Loaded, "the project is read from the cache");
            Assert.Equal("Cached project", project.Attributes["$Title"].StrValue);
        }

        // Context.Connected reloads the extension folder (ExtensionsReloader) before the remote
        // storage thread has signed in; a fresh cache holds the folder's objects after connecting,
        // and its search index is built over them though the metadata comes later.
        [Fact]
        public async Task A_connect_reads_the_extension_folder_into_the_cache_on_a_signed_in_session()
        {
            var (person, client, repository, _) = await StartAsync();
            var extensions = repository.GetObjects(new[] { DObject.ExtensionRootId }).Single();
            await Until(() => extensions.DataState == DataState.Loaded, "the extension folder is loaded");
            var (created, changeset) = NewProject(repository.GetMetadata().Dto, extensions.Source.Clone(), person.Id, "Tools", "Extension_folder");
            repository.Apply(changeset.Changes, "extension folder");
            await Until(() => Saved(repository, created.Id), "the server saved the extension folder");
            client.Dispose();

            // Log events from the Context's assembly are captured in a MemoryAppender during the
            // second start. The finally block removes the appender, so later tests log as before.
            var log = (Hierarchy)LogManager.GetRepository(typeof(Context).Assembly);
            var logged = new MemoryAppender();
            BasicConfigurator.Configure(log, logged);
            try
            {
                var (_, again, _, _) = await StartAsync(null, person);
                again.Dispose();
                // The second start used a fresh cache file. Reopening that file after disposal
                // shows the extension folder's object was stored in it.
                using var cache = new Welletec.Pilot.LocalStorage.LocalStorage(again.Context.StorageFileName);
                Assert.NotNull(cache.LoadObject(created.Id));
                Assert.Empty(again.Errors);
            }
            finally
            {
                log.Root.RemoveAppender(logged);
            }
            // Neither a closed session nor a failed index rebuild may have been logged while the
            // fresh cache was filled.
            Assert.DoesNotContain(logged.GetEvents(), e => e.RenderedMessage.Contains("session was closed") || e.RenderedMessage.Contains("index rebuild failed"));
        }

        [Fact]
        public async Task A_wrong_password_is_refused_and_the_context_never_opens_a_cache()
        {
            await CreateDatabaseWithPersonAsync();
            using var client = new Client();
            client.Build($"{_url}/{Database}", "wrong-pass", CacheFile);
            // Exactly one error is reported, and it is of that exact type.
            await Until(() => !client.Errors.IsEmpty, "the refusal is reported");
            Assert.IsType<PilotSecurityAccessDeniedException>(Assert.Single(client.Errors));
            // A further second passes, and still no repository is built and the context is not
            // initialized.
            await Task.Delay(1000);
            Assert.False(client.Repository.Task.IsCompleted);
            Assert.False(client.Context.IsInitialized);
        }
    }

    /// <summary>
    /// A new connection (048 RemoteStorageConnector) and the server's changeset callbacks
    /// (RemoteStorage) reach the client core in order: a changeset the server announces while the
    /// database opens comes after the database info, else ChangeDetector reverts it as unknown.
    /// </summary>
    public sealed class ClientCoreConnectOrderTests
    {
        /// <summary>
        /// A DispatchProxy that records each called method name in Calls. OpenDatabase runs the
        /// OpeningDatabase hook and returns an empty DDatabaseInfo. Any other call returns what
        /// Answer gives, otherwise a default value.
        /// </summary>
        public class Fake : DispatchProxy
        {
            public Action OpeningDatabase = () => { };
            public Func<MethodInfo, object> Answer = method => null;
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Enqueue(method.Name);
                if (method.Name == nameof(IServerApi.OpenDatabase))
                {
                    OpeningDatabase();
                    return new DDatabaseInfo();
                }
                var answer = Answer(method);
                if (answer != null)
                    return answer;
                // Value-type results get their default, such as 0 or false, because a null
                // returned for them would fail when the proxy unboxes it. Void and reference
                // results get null.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }

            /// <summary>
            /// The proxy is an instance of Fake, which is why tests cast through object to reach
            /// its fields.
            /// </summary>
            public static T Create<T>() => DispatchProxy.Create<T, Fake>();
        }

        [Fact]
        public void A_changeset_announced_while_the_database_opens_reaches_the_listener_after_the_database_info()
        {
            var server = Fake.Create<IServerApi>();
            var listener = Fake.Create<IRemoteStorageListener>();
            var holder = new NullableRemoteStorageListener { Listener = listener };
            var storage = new RemoteStorage(server, Fake.Create<IAuthenticationAsyncApi>(), null, holder, null);
            Task announced = null;
            ((Fake)(object)server).OpeningDatabase = () =>
            {
                announced = Task.Run(() => storage.NotifyChangeset(new DChangeset { Id = 1 }));
                Thread.Sleep(300);
            };
            new RemoteStorageConnector(server, Fake.Create<IConnector>(), holder).Connect();
            announced.Wait();
            // The listener must get Connected before AddChangesets, although the changeset was
            // announced during the open.
            Assert.Equal(new[] { "Connected", "AddChangesets" }, ((Fake)(object)listener).Calls);
        }

        // Context.Connected starts the data provider before the remote storage thread signs in, and
        // the upload queue sends file bodies straight to the server, which refuses them before.
        [Fact]
        public void A_changeset_stored_by_an_earlier_run_is_queued_for_upload_once_the_session_has_signed_in()
        {
            var stored = new Core.NChangesetData(new DChangesetData { Identity = Guid.NewGuid() });
            var storage = Fake.Create<ILocalStorage>();
            ((Fake)(object)storage).Answer = method => method.Name switch
            {
                nameof(ILocalStorage.LoadLocalChangesets) => new INChangesetData[] { stored },
                nameof(ILocalStorage.LoadLocalSettingsChanges) => new INSettingsChange[0],
                _ => null
            };
            var queue = Fake.Create<IChangesetUploadQueue>();
            var dataProvider = new DataProvider(storage, Fake.Create<IRemoteStorage>(), queue, Fake.Create<ISettingsUploadQueue>(),
                Fake.Create<IInvalidVersionRestorer>(), null, null, Fake.Create<IRemoteObjectLoader>(), Fake.Create<IUploadProgressListener>(),
                null, null, null, Fake.Create<IDataProviderListener>(), Fake.Create<IExceptionListener>());

            // Starting the data provider enqueues nothing, because no session has signed in yet.
            dataProvider.Start();
            Assert.Empty(((Fake)(object)queue).Calls);
            // Connecting with the data provider as the listener enqueues the stored changeset
            // exactly once.
            new RemoteStorageConnector(Fake.Create<IServerApi>(), Fake.Create<IConnector>(), dataProvider).Connect();
            Assert.Equal(new[] { "Enqueue" }, ((Fake)(object)queue).Calls);
        }
    }
}

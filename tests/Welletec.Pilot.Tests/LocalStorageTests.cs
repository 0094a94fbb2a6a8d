/*
 * Exercises the client's local storage at two levels. LocalStorageTests opens LocalStorage and
 * FileStorage files in its own temp folder, writes objects, changesets, an offline changeset and
 * file bodies, then reopens the files and reads everything back. It also checks a transaction that
 * is never committed and RemoteDatabaseIdResolver's offline fallback. The second namespace block
 * adds ServerJobsTests cases against a running server. There, RemoteStorageWrapper and
 * ChangesetUploadQueue report through RemoteListener, whose one-shot completion sources turn
 * callbacks into awaitable results, each bounded by a 30-second wait.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The client's local SQLite cache (048 LocalStorage): a new file gets the whole upgrade chain,
    // and what is stored is read back after the file is opened again.
    public class LocalStorageTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the folder unique per test instance. The constructor creates it, and
        /// Dispose deletes it with every file inside.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "localstorage-" + Guid.NewGuid());
        private string FileName => Path.Combine(_folder, "storage.dat");

        public LocalStorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds an object of type 7 under the root, carrying one 3-byte file whose body id the
        /// caller chooses, so the file-id queries have a known answer.
        /// </summary>
        private static DObject NewObject(Guid fileId)
        {
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = 7, ParentId = DObject.RootId, CreatorId = 2, Created = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc) };
            obj.ActualFileSnapshot.Files.Add(new DFile { Name = "a.txt", Body = new DFileBody { Id = fileId, Size = 3 } });
            return obj;
        }

        [Fact]
        public void ObjectsChangesetsAndAnOfflineChangeOutliveReopening()
        {
            var fileId = Guid.NewGuid();
            var obj = NewObject(fileId);
            // This offline changeset holds one change carrying another fresh object, and its
            // reason is "offline".
            var offline = new DChangesetData(Guid.NewGuid(), DateTime.UtcNow, 2, "offline", new[] { new DChange(null, NewObject(Guid.NewGuid())) });

            // Each using block closes the file, and the second one opens a new instance, so every
            // later read comes from disk.
            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(FileName))
            {
                storage.UpdateObject(new NObject(obj));
                // Stores changesets 10 and 12, both touching the object, with no changeset 11
                // between them.
                storage.AddChangesets(new INChangeset[] { new NChangeset(new DChangeset(10, Guid.NewGuid(), new[] { obj.Id })), new NChangeset(new DChangeset(12, Guid.NewGuid(), new[] { obj.Id })) });
                storage.AddLocalChangeset(offline);
            }

            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(FileName))
            {
                Assert.Equal(obj.ParentId, storage.LoadObject(obj.Id).ParentId);
                Assert.Equal(1, storage.GetObjectsCount());
                Assert.Equal(new[] { fileId }, storage.GetFileIds(-1));
                Assert.Empty(storage.GetFileIds(7));

                Assert.Equal(10, storage.GetMinKnownChangesetId());
                Assert.Equal(12, storage.GetMaxKnownChangesetId());
                Assert.Equal(12, storage.GetMaxChangesetIdByObject(obj.Id));
                // With ids 10 and 12 stored, asking with 11 returns only 12.
                Assert.Equal(new long[] { 12 }, storage.GetChangesetIds(11));

                var kept = Assert.Single(storage.LoadLocalChangesets());
                Assert.Equal(offline.Identity, kept.Identity);
                Assert.Equal("offline", kept.Reason);
                // Removal is by identity, and the list is then empty.
                storage.RemoveLocalChangeset(offline.Identity);
                Assert.Empty(storage.LoadLocalChangesets());
            }
        }

        /// <summary>
        /// With the server out of reach, the client starts offline on the database and person its
        /// local cache remembers.
        /// </summary>
        [Fact]
        public void UnreachableServerResolvesToTheRememberedDatabaseOffline()
        {
            var databaseId = Guid.NewGuid();
            // The database id appears only in the file name, so the check on info.DatabaseId shows
            // it is taken from there.
            var fileName = Path.Combine(_folder, databaseId + ".dbp");
            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(fileName))
                storage.SetCurrentPerson(new NPerson(new DPerson { Id = 7, Login = "ivanov" }));

            // Receives the first Connected report. The test blocks on it below for at most 30
            // seconds, and a TimeoutException is raised if nothing arrives.
            var connected = new System.Threading.Tasks.TaskCompletionSource<(DDatabaseInfo, bool)>();
            // Port 1 on the loopback address is used so that the server cannot be reached and the
            // resolver must fall back to the cache.
            var credentials = Welletec.Pilot.Server.Api.ConnectionCredentials.GetConnectionCredentials("http://127.0.0.1:1/db", "ivanov", Welletec.Pilot.Common.DataProtection.SecureStringEx.ConvertToSecureString("pass"));
            var resolver = new Welletec.Pilot.LocalStorage.RemoteDatabaseIdResolver(credentials, new ConnectedListener(connected), null, null,
                new Welletec.Pilot.LocalStorage.LocalCacheDatabaseResolver(fileName), null, 100);
            resolver.Start();

            var (info, isOnline) = connected.Task.WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
            resolver.Stop();
            Assert.False(isOnline);
            Assert.Equal(databaseId, info.DatabaseId);
            Assert.Equal(7, info.Person.Id);
        }

        /// <summary>
        /// TrySetResult keeps the first report and ignores any later ones, instead of throwing.
        /// </summary>
        private sealed class ConnectedListener : Welletec.Pilot.LocalStorage.IRemoteConnectionListener
        {
            private readonly System.Threading.Tasks.TaskCompletionSource<(DDatabaseInfo, bool)> _connected;
            public ConnectedListener(System.Threading.Tasks.TaskCompletionSource<(DDatabaseInfo, bool)> connected) => _connected = connected;
            public void Connected(DDatabaseInfo info, bool isOnline) => _connected.TrySetResult((info, isOnline));
        }

        /// <summary>
        /// What the file storage records goes through its database thread's grouped transaction;
        /// closing the storage commits it, and a writable revision reads as its base until written.
        /// </summary>
        [Fact]
        public void FileStorageFactsOutliveReopeningAndARevisionReadsItsBase()
        {
            // The file storage's upgrade reads the object storage beside it (".dbp" for ".files.dbp").
            using (new Welletec.Pilot.LocalStorage.LocalStorage(Path.Combine(_folder, "storage.dbp"))) { }
            var objectId = Guid.NewGuid();
            var baseId = Guid.NewGuid();
            var revisionId = Guid.NewGuid();
            var filesDatabase = Path.Combine(_folder, "storage.files.dbp");

            using (var files = new Welletec.Pilot.LocalStorage.FileStorage(_folder, null, null, filesDatabase, new Welletec.Pilot.Common.DefaultChunkSizeStrategy()))
            {
                // The base file is created from an empty stream and given the four bytes 1, 2, 3,
                // 4.
                using (var stream = files.Create(baseId, Welletec.Pilot.LocalStorage.FileStorageStream.Empty))
                    stream.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
                // The revision starts over the base's content, so writing 9 at position 2 turns 1,
                // 2, 3, 4 into 1, 2, 9, 4 while leaving the base as it was.
                using (var stream = files.Create(revisionId, files.Open(baseId)))
                {
                    stream.Position = 2;
                    stream.Write(new byte[] { 9 }, 0, 1);
                }
                files.SetActualFileId(objectId, revisionId);
                // The base is frozen, while the revision built on it stays writable, as the
                // reopened storage confirms.
                files.Freeze(baseId);
            }

            using (var files = new Welletec.Pilot.LocalStorage.FileStorage(_folder, null, null, filesDatabase, new Welletec.Pilot.Common.DefaultChunkSizeStrategy()))
            {
                Assert.Equal(revisionId, files.GetActualFileId(objectId));
                Assert.Equal(baseId, files.GetBaseFileId(revisionId));
                Assert.True(files.IsFrozen(baseId));
                Assert.False(files.IsFrozen(revisionId));
                using (var stream = files.Open(revisionId))
                {
                    Assert.False(stream.IsReadOnly);
                    var content = new byte[4];
                    stream.ReadExactly(content);
                    // These bytes show the revision's own write laid over the base's untouched
                    // bytes.
                    Assert.Equal(new byte[] { 1, 2, 9, 4 }, content);
                }
            }
        }

        [Fact]
        public void UncommittedTransactionLeavesNothingBehind()
        {
            var obj = NewObject(Guid.NewGuid());
            using (var storage = new Welletec.Pilot.LocalStorage.LocalStorage(FileName))
            {
                // The transaction is disposed without a commit, so the update is rolled back and
                // LoadObject then returns null.
                using (storage.BeginTransaction())
                    storage.UpdateObject(new NObject(obj));

                Assert.Null(storage.LoadObject(obj.Id));
            }
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.Server.Api.Contracts;

    // The local storage's remote side against the server as the daemon builds it (ServerJobsTests'
    // server): RemoteStorageWrapper over ClientApi as Context joins them, and the changeset upload
    // queue. A change queued while offline is kept and saved once the client connects.
    public sealed partial class ServerJobsTests
    {
        [Fact]
        public async Task LocalStorage_change_queued_offline_is_saved_on_connect_and_read_back()
        {
            // The returned person's id is what the server must report on connect and what the new
            // project is created under.
            var person = await CreateDatabaseWithPersonAsync();
            var api = CreateClientApi(PersonPassword);
            var listener = new RemoteListener();
            // The one client API object fills all five remote interfaces. The listener receives
            // both storage callbacks and exceptions.
            var wrapper = new RemoteStorageWrapper(api, api, api, api, api, null, 1000) { RemoteStorageListener = listener, ExceptionListener = listener };
            // The changeset here carries no files, so the queue gets a file storage with nothing
            // in it.
            var queue = new ChangesetUploadQueue(new NullableFileStorage(), api, wrapper.RemoteStorage, listener, new DefaultChunkSizeStrategy(), new UploadProgressListener());
            // Cleanup stops the queue before the wrapper it uploads through.
            _toDispose.Add(new Disposer(() => { queue.Stop(); wrapper.Stop(); }));

            // Built from what the server holds, then queued while offline.
            api.Connect();
            var metadata = api.GetMetadata(0);
            var root = api.GetObjects(new[] { DObject.RootId }).Single();
            // Disconnecting before enqueueing means the changeset waits in the queue until the
            // wrapper starts and connects.
            api.Disconnect();
            var (created, changeset) = NewProject(metadata, root, person.Id, "Project L");
            queue.Enqueue(new NChangesetData(changeset));

            wrapper.Start();
            // The server must report the same person this test's database was set up with.
            Assert.Equal(person.Id, (await listener.Connected.Task.WaitAsync(TimeSpan.FromSeconds(30))).Person.Id);
            var saved = await listener.Saved.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(changeset.Identity, saved.Identity);

            // Loads one existing id and one random one. The existing object arrives through
            // UpdateObjects, and the random id through UpdateNonExistentObjects.
            wrapper.RemoteStorage.LoadObjects(new[] { created.Id, Guid.NewGuid() });
            var loaded = await listener.Objects.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal("Project L", loaded.Single().Attributes["$Title"].StrValue);
            Assert.Single(await listener.Missing.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// A changeset the server refuses is reported for its identity, not kept for a retry.
        /// </summary>
        [Fact]
        public async Task LocalStorage_change_refused_by_the_server_is_reported_for_its_identity()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var api = CreateClientApi(PersonPassword);
            var listener = new RemoteListener();
            var wrapper = new RemoteStorageWrapper(api, api, api, api, api, null, 1000) { RemoteStorageListener = listener, ExceptionListener = listener };
            // Stop is passed as a method group, so cleanup stops the wrapper.
            _toDispose.Add(new Disposer(wrapper.Stop));
            wrapper.Start();
            await listener.Connected.Task.WaitAsync(TimeSpan.FromSeconds(30));

            // An object of a type the metadata does not hold: the server refuses.
            var (_, changeset) = NewProject(api.GetMetadata(0), api.GetObjects(new[] { DObject.RootId }).Single(), person.Id, "Project R");
            // The type is changed after the changeset is built, so the change refers to a type the
            // server does not know.
            changeset.Changes[0].New.TypeId = 987654;
            wrapper.RemoteStorage.SaveChanges(new NChangesetData(changeset));

            var (identity, error) = await listener.Refused.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(changeset.Identity, identity);
            Assert.NotNull(error);
            // The refusal must not also be reported as a successful save.
            Assert.False(listener.Saved.Task.IsCompleted);
        }

        /// <summary>
        /// A file written into one client's local file storage is uploaded with the changeset that
        /// adds it, and another client's file storage loads it from the server.
        /// </summary>
        [Fact]
        public async Task LocalStorage_file_written_locally_is_uploaded_and_loaded_by_another_client()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var api = CreateClientApi(PersonPassword);
            var listener = new RemoteListener();
            var wrapper = new RemoteStorageWrapper(api, api, api, api, api, null, 1000) { RemoteStorageListener = listener, ExceptionListener = listener };
            // 70000 bytes follow the pattern i % 251. Since 251 does not divide any power of two,
            // a block written at the wrong offset would change the bytes read back.
            var content = Enumerable.Range(0, 70000).Select(i => (byte)(i % 251)).ToArray();
            var fileId = Guid.NewGuid();
            // Each client's object storage is opened first, as Context does; the file storage's
            // upgrade reads it.
            var storages = new[] { "client1", "client2" }.Select(c => new Welletec.Pilot.LocalStorage.LocalStorage(Path.Combine(_folder, c + ".dbp"))).ToList();
            // The two file storages use separate folders and databases, so the reader can only get
            // the body from the server.
            var writer = new FileStorage(Path.Combine(_folder, "client1"), api, null, Path.Combine(_folder, "client1.files.dbp"), new DefaultChunkSizeStrategy());
            var reader = new FileStorage(Path.Combine(_folder, "client2"), api, null, Path.Combine(_folder, "client2.files.dbp"), new DefaultChunkSizeStrategy());
            // The queue uploads file bodies from the writer's storage along with the changeset.
            var queue = new ChangesetUploadQueue(writer, api, wrapper.RemoteStorage, listener, new DefaultChunkSizeStrategy(), new UploadProgressListener());
            // Cleanup disposes the queue, the wrapper and the file storages before the object
            // storages they depend on.
            _toDispose.Add(new Disposer(() => { queue.Stop(); wrapper.Stop(); writer.Dispose(); reader.Dispose(); storages.ForEach(x => x.Dispose()); }));

            wrapper.Start();
            await listener.Connected.Task.WaitAsync(TimeSpan.FromSeconds(30));
            using (var stream = writer.Create(fileId, FileStorageStream.Empty))
                stream.Write(content, 0, content.Length);
            var (created, changeset) = NewProject(api.GetMetadata(0), api.GetObjects(new[] { DObject.RootId }).Single(), person.Id, "Project F");
            var file = new DFile { Name = "a.bin", Body = new DFileBody { Id = fileId, Size = content.Length, Created = DateTime.UtcNow, Modified = DateTime.UtcNow, Accessed = DateTime.UtcNow } };
            // The file is added to the object the changeset was built with, so it travels in that
            // changeset.
            created.ActualFileSnapshot.Files.Add(file);
            queue.Enqueue(new NChangesetData(changeset));
            // Waits for whichever comes first, a save or a refusal, for at most 30 seconds.
            await Task.WhenAny(listener.Saved.Task, listener.Refused.Task).WaitAsync(TimeSpan.FromSeconds(30));
            // On a refusal, the failure message shows the reported exception.
            Assert.False(listener.Refused.Task.IsCompleted, listener.Refused.Task.IsCompleted ? listener.Refused.Task.Result.Item2.ToString() : null);

            var load = new FileLoadOperation(file, reader, null, new DefaultChunkSizeStrategy(), 5);
            // Processing runs the load to completion before the checks that follow.
            load.Processing();
            Assert.True(load.IsCompletedSuccessfully());
            // IsFull confirms that every byte of the body arrived, before the content is compared.
            Assert.True(reader.IsFull(fileId));
            using (var stream = reader.Open(fileId))
            {
                var loaded = new byte[content.Length];
                stream.ReadExactly(loaded);
                Assert.Equal(content, loaded);
            }
        }

        /// <summary>
        /// Wraps a cleanup delegate as an IDisposable so it can go into `_toDispose`.
        /// </summary>
        private sealed class Disposer : IDisposable
        {
            private readonly Action _dispose;
            public Disposer(Action dispose) => _dispose = dispose;
            public void Dispose() => _dispose();
        }

        /// <summary>
        /// Each callback of interest completes its own source once, and TrySetResult ignores
        /// repeats, so each one holds the first result. RunContinuationsAsynchronously keeps the
        /// test's awaits from resuming on the storage's callback thread.
        /// </summary>
        private sealed class RemoteListener : IRemoteStorageListener, IExceptionListener
        {
            public readonly TaskCompletionSource<DDatabaseInfo> Connected = New<DDatabaseInfo>();
            public readonly TaskCompletionSource<INChangeset> Saved = New<INChangeset>();
            public readonly TaskCompletionSource<(Guid, Exception)> Refused = New<(Guid, Exception)>();
            public readonly TaskCompletionSource<List<INObject>> Objects = New<List<INObject>>();
            public readonly TaskCompletionSource<List<Guid>> Missing = New<List<Guid>>();

            private static TaskCompletionSource<T> New<T>() => new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            /// <summary>
            /// The interface method is implemented explicitly, because a public field named
            /// Connected already takes that name.
            /// </summary>
            void IRemoteConnectionListener.Connected(DDatabaseInfo info, bool isOnline) => Connected.TrySetResult(info);
            public void SaveCompleted(INChangeset changeset) => Saved.TrySetResult(changeset);
            public void ErrorOccurred(Guid data, Exception fault) => Refused.TrySetResult((data, fault));
            public void UpdateObjects(IEnumerable<INObject> objects) => Objects.TrySetResult(objects.ToList());
            public void UpdateNonExistentObjects(IReadOnlyCollection<Guid> ids) => Missing.TrySetResult(ids.ToList());
            /// <summary>
            /// An error handed to the exception listener also completes Refused, with Guid.Empty as
            /// the identity, so waits on Refused end instead of timing out.
            /// </summary>
            public bool HandleError(Exception ex) => Refused.TrySetResult((Guid.Empty, ex));
            /// <summary>
            /// The remaining callbacks are ignored by these tests.
            /// </summary>
            public void UpdateMetadata(INMetadata metadata) { }
            public void UpdateHistoryItems(IEnumerable<INHistoryItem> historyItems) { }
            public void AddChangesets(IReadOnlyList<INChangeset> newChangesets) { }
            public void UpdatePeople(IReadOnlyList<INPerson> people) { }
            public void UpdateOrganisationUnits(IReadOnlyList<INOrganisationUnit> organisationUnits) { }
            public void NotifyOrganisationUnitChanged(long lastOrgUnitChangeId) { }
            public void NotifyPersonChanged(long lastPersonChangeId) { }
            public void ErrorOccurred(Exception exception) { }
            public void UpdateSearchResult(INSearchResult searchResult) { }
            public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult) { }
            public void UpdateSettings(Guid requestId, INSettings settings) { }
            public void UpdateLocalSettings(INSettings settings) { }
            public void SettingsSaveCompleted(Guid identity) { }
            public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result) { }
            public void UpdateCommandError(Guid requestId, Exception exception) { }
            public void NotifyCustomNotification(string name, byte[] data) { }
            public void UpdateAccessChange(Guid objectId) { }
            public void UpdateNotifications(IEnumerable<INNotification> notifications) { }
        }
    }
}

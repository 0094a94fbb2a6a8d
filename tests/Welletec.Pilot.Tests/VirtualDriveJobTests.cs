/*
 * Works the client's virtual drive against the server ServerTestBase provides. Each drive test
 * builds a client core through the nested Client, waits for its repository and creates a project
 * in Pilot. It then drives the FUSE operations directly on the storage queue, the WinFsp
 * operations on FspVirtualDrive, or the whole Linux App on Avalonia's headless platform with a
 * real mount. Synchronisation with the server is asynchronous, so results are checked by polling
 * with Until. Client answers every callback the core asks for, records errors and exit requests,
 * and owns the drive parts Mount creates so Dispose can release them. The last tests cover the
 * task template observer and the menu builder without a drive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Tmds.Fuse;
using Tmds.Linux;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Common.SettingsSerialization;
using Welletec.Pilot.ThreeDStorageLinux.Data;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.Fsp;
using Welletec.Pilot.VirtualFileSystem.Fuse;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Xunit;
using Fsp;
using Avalonia.Controls;
using Avalonia.Headless;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using SettingsProvider = Welletec.Pilot.ProjectionsRepository.SettingsProvider;
using ObjectsLoader = Welletec.Pilot.ClientCore.ObjectsLoader;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using VirtualDriveThreadProfiler = Welletec.Pilot.Client.ProjectFiles.VirtualDriveThreadProfiler;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The Linux drive's job: 057's file-system operations (FuseVirtualDrive) over 079's items and
    /// queues, joined as 079's storage session joins them, on the client core as 006 builds it,
    /// against the daemon-built server. The first test calls the operations directly, on the storage
    /// queue as the FUSE thread calls them; the second mounts the drive through libfuse3.
    /// </summary>
    public sealed class VirtualDriveJobTests : ServerTestBase
    {
        /// <summary>
        /// A single object passed in every listener, settings-store, notifier, exit and
        /// authorisation slot that Context.Build, the drive parts and the App commands take. Almost
        /// every callback does nothing. Exceptions passed to HandleError or Error go into Errors,
        /// which each drive test asserts empty at its end.
        /// </summary>
        private sealed class Client : IExceptionListener, IDatabaseListener, ISyncListener, IConnectionSettingsStore,
            IProjectItemStateChangedNotifier, Welletec.Pilot.Client.Tools.ISupportExit, IAuthorisationRequest, IDisposable
        {
            /// <summary>
            /// Counts RequestExit calls; the tray check expects exactly one, from its quit item.
            /// </summary>
            public int Exits;
            public void RequestExit() => Exits++;
            public void RequestAuth() { }
            public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
            public readonly ConnectionListener Connection = new ConnectionListener();
            /// <summary>
            /// Completed from inside the context's build callback. RunContinuationsAsynchronously
            /// keeps the awaiting test from continuing on the thread that calls SetResult.
            /// </summary>
            public readonly TaskCompletionSource<ProjectionsRepository.ProjectionsRepository> Repository =
                new TaskCompletionSource<ProjectionsRepository.ProjectionsRepository>(TaskCreationOptions.RunContinuationsAsynchronously);
            /// <summary>
            /// Filled by Mount in the order controller, delete queue, commit queue, and disposed in
            /// that order. The commit-on-next-start test finds the CommitQueue here by type to stop
            /// it early.
            /// </summary>
            public readonly List<IDisposable> Parts = new List<IDisposable>();
            public Context Context;
            public FspVirtualDrive FspDrive;

            public bool HandleError(Exception ex) { Errors.Enqueue(ex); return true; }
            public void Updating() { }
            public void Ready() { }
            public void Error(Exception exception) => Errors.Enqueue(exception);
            public void AddSyncObject(Guid id, string title) { }
            public void RemoveSyncObject(Guid id) { }
            public ConnectionParams ConnectionSettings { get; set; }
            public Tokens Tokens { get; set; }
            public string GetConnectionString() => null;

            // The drive's item events (the session hands them to the shell listeners).
            public void AddItemStateListener(IProjectItemStateListener listener) { }
            public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown) { }
            public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown) { }
            public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown) { }
            public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown) { }
            public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown) { }
            public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown) { }
            public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown) { }

            // As LinuxContextWrapper.BuildContext (006): the context, then the repository on 079's
            // prioritized queue.
            public void Build(string url, string password, string cacheFile)
            {
                // The aggregators are made empty here; the repository adds itself to them inside
                // the callback once it exists. The sync state provider is wrapped before being
                // shared by the context and the repository.
                var listeners = new DataProviderListenerAggregator();
                var syncState = new SyncStateProviderThreadSafe(new SyncStateProvider(listeners));
                var messagesListeners = new MessagesProviderListenerAggregator();
                var dispatcher = new DummyDispatcher();
                Context = new Context(LicenseCodes.PILOT_ENTERPRISE);
                // This Client fills several listener slots of Build. The callback ignores
                // isOnline: it makes the repository on a new PrioritizedQueue, registers it with
                // both aggregators, initialises it and publishes it through Repository.
                Context.Build(Connection, ConnectionCredentials.GetConnectionCredentials(url, PersonLogin, password.ConvertToSecureString()),
                    RemoteDatabaseIdResolverFactory.Instance, new LocalCacheDatabaseResolver(cacheFile), null, this, this, listeners,
                    messagesListeners, this, syncState, isOnline =>
                    {
                        // The same queue is passed as the repository's queue and, through
                        // ContextThreadDispatcherAdapter, as its context dispatcher. That is the
                        // queue the tests' drive operations run on.
                        var queue = new PrioritizedQueue(this, new VirtualDriveThreadProfiler());
                        var repository = new ProjectionsRepository.ProjectionsRepository(Context.DataProvider, dispatcher, syncState,
                            Context.MessagesProvider, new DummyChangeProcessor(), Context.SubscriptionManager, queue, new ContextThreadDispatcherAdapter(queue));
                        // The repository is registered with both aggregators before Initialize and
                        // before it is published, so the test only ever receives a repository that
                        // is already listening.
                        listeners.AddListener(repository);
                        messagesListeners.AddListener(repository);
                        repository.Initialize();
                        Repository.SetResult(repository);
                    }, new DefaultChunkSizeStrategy(), null, this, null, CallServiceDecorator.Undecorated, new ExtensionsReloader(), false, 500);
            }

            // As PilotStorageSession.Initialize (079) makes the drive's parts and FuseVirtualFileSystem
            // (057) the drive.
            public (FuseVirtualDrive Drive, ProjectItemsController Controller) Mount(ProjectionsRepository.ProjectionsRepository repository, string archiveFolder)
            {
                // The drive's parts are built over the repository's queue, storage dispatcher and
                // the context's file storage: the objects loader, commit, delete and download
                // queues, settings, file types, temp-file detection, and temp storage rooted at
                // archiveFolder.
                var queue = repository.Queue;
                var storageDispatcher = repository.StorageDispatcher;
                var fileStorage = Context.FileStorage;
                var objectsLoader = new ObjectsLoader(repository, new DispatchingConnectionListener(storageDispatcher, Connection),
                    new ContextThreadDispatcherAdapter(queue), OperationPriority.Normal);
                var commitQueue = new CommitQueue(repository, fileStorage, queue, this, null);
                var deleteQueue = new DeleteQueue(queue);
                var downloadQueue = new DownloadQueue(fileStorage, queue, this, new DefaultChunkSizeStrategy());
                var settingsProvider = new SettingsProvider(repository, storageDispatcher);
                var logger = LogManager.GetLogger(typeof(VirtualDriveJobTests));
                var fileTypes = new FileTypesStorage(repository, logger, storageDispatcher);
                var storageSettings = new StorageSettings(settingsProvider, fileTypes);
                var tempFileDetector = new TempFileDetector(settingsProvider);
                var tempFileStorage = new TempFileStorage(archiveFolder, this, storageSettings, storageDispatcher);
                ProjectItemsController controller = null;
                // The controller is constructed inside queue.Invoke, with the 0 passed as given,
                // so it is made on the storage queue. As OnQueue also relies on, Invoke has
                // returned after running it, so controller is set before it is used below.
                queue.Invoke(() => controller = new ProjectItemsController(repository, fileStorage, objectsLoader, new NullablePilotStorageDialogService(), this,
                    commitQueue, deleteQueue, downloadQueue, tempFileStorage, tempFileDetector, storageSettings, new LinuxPlatformSpecifics()), 0);
                Parts.Add(controller);
                Parts.Add(deleteQueue);
                Parts.Add(commitQueue);
                // The two drives share the controller, delete queue, temp-file detector and file
                // types, and each gets its own opened-files monitor. Only the FUSE drive is
                // returned; the WinFsp drive is kept in FspDrive.
                var drive = new FuseVirtualDrive(controller, new OpenedFilesMonitor(null), deleteQueue, tempFileDetector,
                    new List<IOpenCloseController>(), fileTypes);
                // As FspVirtualFileSystem (079) makes the WinFsp drive over the same parts.
                FspDrive = new FspVirtualDrive(controller, new OpenedFilesMonitor(null), deleteQueue, tempFileDetector,
                    new List<IOpenCloseController>(), fileTypes, queue, archiveFolder);
                return (drive, controller);
            }

            /// <summary>
            /// The drive parts are released before the context they use. Clearing Parts and nulling
            /// Context means a second call does nothing, as happens when the first drive test
            /// disposes explicitly and again through using.
            /// </summary>
            public void Dispose()
            {
                foreach (var part in Parts)
                    part.Dispose();
                Parts.Clear();
                Context?.Dispose();
                Context = null;
            }
        }

        /// <summary>
        /// Tries the condition up to 300 times, 100 ms apart (about 30 seconds), then asserts it
        /// once more with the description as the failure message. A condition is therefore
        /// evaluated again after it first holds, so it must tolerate repeated calls.
        /// </summary>
        private static async Task Until(Func<bool> condition, string what)
        {
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition(), what);
        }

        /// <summary>
        /// The drive's operations take paths as UTF-8 bytes, the form libfuse passes them in.
        /// </summary>
        private static byte[] P(string path) => Encoding.UTF8.GetBytes(path);

        // The FUSE thread (FuseVirtualDriveThread) runs each operation on the storage queue.
        private static T OnQueue<T>(IPrioritizedQueue queue, Func<T> operation)
        {
            // The delegate writes into result inside Invoke. result is read only after Invoke
            // returns, so it holds the operation's value.
            var result = default(T);
            queue.Invoke(() => result = operation(), 0);
            return result;
        }

        // What ReadDir lists (DirectoryContent hands entries to libfuse's filler, so the folder's
        // children are read as ReadDir reads them), each found by GetAttr.
        private static List<string> List(IPrioritizedQueue queue, FuseVirtualDrive drive, ProjectItemsController controller, string path)
        {
            // The path is split into names with empty entries dropped, so "/" gives an empty
            // array, which the tests use to reach the drive root. A path that does not resolve to
            // a folder gives null, which the Until conditions treat as not yet.
            return OnQueue(queue, () =>
            {
                var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (!(controller.GetProjectItemByPath(parts) is IFolderItem folder))
                    return null;
                var stat = new stat();
                // A child is kept only when GetAttr on its full path returns 0; e.g. "/Project A"
                // and "Docs" give "/Project A/Docs". The one stat buffer is reused for every call.
                return folder.Children.Select(x => x.Name)
                    .Where(x => drive.GetAttr(P(path.TrimEnd('/') + "/" + x), ref stat, null) == 0).ToList();
            });
        }

        [Fact]
        public async Task The_drive_lists_and_reads_what_Pilot_holds_and_sends_a_file_written_to_it_and_refuses_writes_where_it_must()
        {
            var person = await CreateDatabaseWithPersonAsync();
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            using var client = new Client();
            // A new cache file name per test, so no state carries over from earlier runs.
            client.Build($"{_url}/{Database}", PersonPassword, Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp"));
            // WaitAsync throws TimeoutException if the build callback has not published a
            // repository within 30 seconds.
            var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => repository.IsInitialized, "the repository is initialized");
            var root = repository.GetObjects(new[] { DObject.RootId }).Single();
            await Until(() => root.DataState == DataState.Loaded, "the root is loaded");

            // In Pilot: a project with a folder holding a file.
            var (project, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Project A");
            repository.Apply(changeset.Changes, "new project");
            var docsId = Guid.NewGuid();
            var planId = Guid.NewGuid();
            var modifier = repository.NewModifier();
            modifier.CreateProjectFolder(docsId, project.Id, "Docs");
            // The file's content is the 5 bytes of "hello", read through the drive below.
            modifier.CreateProjectFile(planId, docsId, "plan.txt").AddFile(new DocumentInfo("plan.txt", () => new MemoryStream(Encoding.UTF8.GetBytes("hello")),
                DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow), new FileStorageProvider(client.Context.FileStorage));
            modifier.Apply();
            // Both conditions must hold in the same check, so the drive is mounted only after the
            // server has the file.
            await Until(() => repository.GetCachedObject(planId)?.LastChange > 0 && repository.GetSynchronizationState(planId) == SynchronizationState.Synchronized,
                "the server saved the file");

            // Mount only builds the parts; MountAsync puts the project at the drive root.
            // MountTarget.DiskRoot, null and DateTime.MaxValue are passed as given.
            var (drive, controller) = client.Mount(repository, Path.Combine(_folder, "Drive"));
            var queue = repository.Queue;
            await controller.MountAsync(project.Id, MountTarget.DiskRoot, null, DateTime.MaxValue);

            // Listed and read through the drive.
            await Until(() => List(queue, drive, controller, "/")?.Contains("Project A") == true, "the project is on the drive");
            await Until(() => List(queue, drive, controller, "/Project A")?.Contains("Docs") == true, "the folder is listed");
            await Until(() => List(queue, drive, controller, "/Project A/Docs")?.Contains("plan.txt") == true, "the file is listed");
            var info = new FuseFileInfo();
            // The drive follows the FUSE convention: 0 for success, a negative errno for a
            // refusal, as the EACCES checks below show.
            Assert.Equal(0, OnQueue(queue, () => drive.Open(P("/Project A/Docs/plan.txt"), ref info)));
            var buffer = new byte[64];
            // Read returns the byte count, 5 here; the 64-byte buffer is larger than the file.
            var read = OnQueue(queue, () => drive.Read(P("/Project A/Docs/plan.txt"), 0, buffer, ref info));
            Assert.Equal("hello", Encoding.UTF8.GetString(buffer, 0, read));
            // The lambda returns 0 only because OnQueue needs a value; Release's own result is not
            // checked.
            OnQueue(queue, () => { drive.Release(P("/Project A/Docs/plan.txt"), ref info); return 0; });

            // Written through the drive: a new file with its content reaches the server.
            var created = new FuseFileInfo();
            Assert.Equal(0, OnQueue(queue, () => drive.Create(P("/Project A/Docs/new.txt"), 0, ref created)));
            var written = Encoding.UTF8.GetBytes("written");
            // Write returns the number of bytes written, 7 for "written".
            Assert.Equal(written.Length, OnQueue(queue, () => drive.Write(P("/Project A/Docs/new.txt"), 0, written, ref created)));
            OnQueue(queue, () => { drive.Release(P("/Project A/Docs/new.txt"), ref created); return 0; });
            // The item created through the drive is looked up on the queue to get the id of the
            // Pilot object behind it.
            var newId = OnQueue(queue, () => ((ProjectFile)controller.GetProjectItemByPath(new[] { "Project A", "Docs", "new.txt" })).StorageItem.Id);
            await Until(() => repository.GetCachedObject(newId)?.ActualFileSnapshot.Files.Count == 1
                && repository.GetSynchronizationState(newId) == SynchronizationState.Synchronized, "the written file is sent");

            // An editor's save: a temporary file (kept on the local disk, not in Pilot) written and
            // renamed over the file gives the file its content, which is sent.
            var temp = new FuseFileInfo();
            // The temp-file detector classifies this name as temporary, so the controller holds a
            // TempFile for it rather than a Pilot file.
            Assert.Equal(0, OnQueue(queue, () => drive.Create(P("/Project A/Docs/~new.tmp"), 0, ref temp)));
            Assert.IsType<TempFile>(OnQueue(queue, () => controller.GetProjectItemByPath(new[] { "Project A", "Docs", "~new.tmp" })));
            var saved = Encoding.UTF8.GetBytes("saved");
            OnQueue(queue, () => drive.Write(P("/Project A/Docs/~new.tmp"), 0, saved, ref temp));
            OnQueue(queue, () => { drive.Release(P("/Project A/Docs/~new.tmp"), ref temp); return 0; });
            // The rename over the existing new.txt returns 0, and the temporary file's content
            // becomes new.txt's content.
            Assert.Equal(0, OnQueue(queue, () => drive.Rename(P("/Project A/Docs/~new.tmp"), P("/Project A/Docs/new.txt"), 0)));
            // The first version goes to the history (a new file's first commit is that version),
            // with the person as its creator.
            await Until(() => repository.GetCachedObject(newId).PreviousFileSnapshots.Count == 1
                && repository.GetSynchronizationState(newId) == SynchronizationState.Synchronized, "the saved content is sent");
            Assert.Equal(person.Id, repository.GetCachedObject(newId).PreviousFileSnapshots.Single().CreatorId);
            // Docs still holds exactly plan.txt and new.txt; the temporary file never became a
            // Pilot object.
            Assert.Equal(2, repository.GetCachedObject(docsId).Children.Count);

            // The drive's rules: a file edited here while Pilot got another version is in
            // conflict; nothing is made at the top, a project is not renamed, a frozen file refuses
            // writing.
            var editing = new FuseFileInfo { flags = LibC.O_WRONLY };
            Assert.Equal(0, OnQueue(queue, () => drive.Open(P("/Project A/Docs/plan.txt"), ref editing)));
            OnQueue(queue, () => drive.Write(P("/Project A/Docs/plan.txt"), 0, Encoding.UTF8.GetBytes("mine"), ref editing));
            var theirs = repository.NewModifier();
            // A second modifier on the same repository creates a new version while the local edit
            // is pending; the drive then marks the file Conflicted.
            theirs.EditObject(planId).CreateSnapshot("theirs").AddFile(new DocumentInfo("plan.txt", () => new MemoryStream(Encoding.UTF8.GetBytes("theirs")),
                DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow), new FileStorageProvider(client.Context.FileStorage));
            theirs.Apply();
            // The item's state is read on the queue, where the controller's items are read
            // throughout these tests.
            await Until(() => OnQueue(queue, () => controller.GetProjectItemByPath(new[] { "Project A", "Docs", "plan.txt" }).State
                .HasFlag(ProjectFileState.Conflicted)), "the edited file is in conflict");

            var atTop = new FuseFileInfo();
            // The refusals are negated errno values: creating a file at the top, or renaming a
            // project, gives -EACCES.
            Assert.Equal(-LibC.EACCES, OnQueue(queue, () => drive.Create(P("/loose.txt"), 0, ref atTop)));
            Assert.Equal(-LibC.EACCES, OnQueue(queue, () => drive.Rename(P("/Project A"), P("/Project B"), 0)));
            var freeze = repository.NewModifier();
            freeze.EditObject(newId).SetState(ObjectState.Frozen);
            freeze.Apply();
            // The freeze is applied through the repository, and the test waits until the queue
            // sees it before trying to write.
            await Until(() => OnQueue(queue, () => repository.GetObject(newId).StateInfo.State) == ObjectState.Frozen, "the file is frozen");
            var refused = new FuseFileInfo { flags = LibC.O_WRONLY };
            Assert.Equal(-LibC.EACCES, OnQueue(queue, () => drive.Open(P("/Project A/Docs/new.txt"), ref refused)));
            // Truncate is refused by path alone, without file info.
            Assert.Equal(-LibC.EACCES, OnQueue(queue, () => drive.Truncate(P("/Project A/Docs/new.txt"), 0, null)));
            Assert.Empty(client.Errors);

            // The server holds them (one session a person: the client leaves first).
            client.Dispose();
            // A separate raw server connection; the password is sent encrypted with EncryptAes.
            var other = await ConnectAsync();
            await other.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), null);
            var sent = (await other.GetServerAsyncApi().GetObjectsAsync(new[] { newId })).Single();
            // The title attribute holds the name the drive gave the file, and the body size is 5,
            // the length of "saved".
            Assert.Equal("new.txt", sent.Attributes["$Title"].StrValue);
            Assert.Equal(saved.Length, sent.ActualFileSnapshot.Files.Single().Body.Size);
        }

        [Fact]
        public async Task A_file_a_session_left_waiting_for_commit_is_sent_at_the_next_start()
        {
            var person = await CreateDatabaseWithPersonAsync();
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            // Both clients below use the same cache file, so the second start finds what the first
            // left behind.
            var cacheFile = Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp");
            // Assigned inside the first client's block and used in the second's.
            Guid lateId;
            using (var client = new Client())
            {
                client.Build($"{_url}/{Database}", PersonPassword, cacheFile);
                var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
                await Until(() => repository.IsInitialized, "the repository is initialized");
                var root = repository.GetObjects(new[] { DObject.RootId }).Single();
                await Until(() => root.DataState == DataState.Loaded, "the root is loaded");
                var (project, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Project A");
                repository.Apply(changeset.Changes, "new project");
                var (drive, controller) = client.Mount(repository, Path.Combine(_folder, "Drive"));
                var queue = repository.Queue;
                await controller.MountAsync(project.Id, MountTarget.DiskRoot, null, DateTime.MaxValue);
                await Until(() => List(queue, drive, controller, "/")?.Contains("Project A") == true, "the project is on the drive");

                // A new file closed as the session ends (its commit queue stopped before the queue
                // saved it): it is left waiting for commit in the file store.
                client.Parts.OfType<CommitQueue>().Single().Dispose();
                var created = new FuseFileInfo();
                Assert.Equal(0, OnQueue(queue, () => drive.Create(P("/Project A/late.txt"), 0, ref created)));
                OnQueue(queue, () => drive.Write(P("/Project A/late.txt"), 0, Encoding.UTF8.GetBytes("late"), ref created));
                OnQueue(queue, () => { drive.Release(P("/Project A/late.txt"), ref created); return 0; });
                lateId = OnQueue(queue, () => ((ProjectFile)controller.GetProjectItemByPath(new[] { "Project A", "late.txt" })).StorageItem.Id);
                // The object itself reaches the server; only its file content is still held back.
                await Until(() => repository.GetSynchronizationState(lateId) == SynchronizationState.Synchronized, "the new file's object is sent");
                // The file store reports the content as awaiting commit, and the cached object has
                // no file yet.
                Assert.True(client.Context.FileStorage.IsAwaitingForCommit(lateId));
                Assert.Empty(repository.GetCachedObject(lateId).ActualFileSnapshot.Files);
            }

            // The next start on the same cache: the file is committed once the drive loads it.
            using (var client = new Client())
            {
                // Built on the same cache file; no project is created again.
                client.Build($"{_url}/{Database}", PersonPassword, cacheFile);
                var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
                await Until(() => repository.IsInitialized, "the repository is initialized");
                // Only Mount is called, without MountAsync; building the drive parts is enough for
                // the waiting content to be committed.
                client.Mount(repository, Path.Combine(_folder, "Drive"));
                await Until(() => repository.GetCachedObject(lateId)?.ActualFileSnapshot.Files.Count == 1
                    && repository.GetSynchronizationState(lateId) == SynchronizationState.Synchronized, "the waiting file is sent");
                // The committed body is 4 bytes, the length of "late".
                Assert.Equal(4, repository.GetCachedObject(lateId).ActualFileSnapshot.Files.Single().Size);
                Assert.False(client.Context.FileStorage.IsAwaitingForCommit(lateId));
                Assert.Empty(client.Errors);
            }
        }

        // What WinFsp lists of a folder: the folder opened, its entries read one by one.
        private static List<string> FspList(FspVirtualDrive drive, string path)
        {
            // A non-success status from Open gives null, which the Until conditions treat as not
            // yet; the 0, 0 arguments are passed as given.
            if (drive.Open(path, 0, 0, out var node, out var desc, out _, out _) != FileSystemBase.STATUS_SUCCESS)
                return null;
            var names = new List<string>();
            object context = null;
            // ReadDirectoryEntry keeps its position in context and returns false after the last
            // entry. The folder's node is closed afterwards.
            while (drive.ReadDirectoryEntry(node, desc, null, null, ref context, out var name, out _))
                names.Add(name);
            drive.Close(node, desc);
            return names;
        }

        [Fact]
        public async Task The_WinFsp_drive_lists_reads_and_sends_a_file_written_to_it_and_makes_nothing_at_the_top()
        {
            var person = await CreateDatabaseWithPersonAsync();
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            using var client = new Client();
            client.Build($"{_url}/{Database}", PersonPassword, Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp"));
            var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => repository.IsInitialized, "the repository is initialized");
            var root = repository.GetObjects(new[] { DObject.RootId }).Single();
            await Until(() => root.DataState == DataState.Loaded, "the root is loaded");
            var (project, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Project A");
            repository.Apply(changeset.Changes, "new project");
            var docsId = Guid.NewGuid();
            var modifier = repository.NewModifier();
            modifier.CreateProjectFolder(docsId, project.Id, "Docs");
            modifier.Apply();
            var (_, controller) = client.Mount(repository, Path.Combine(_folder, "Drive"));
            await controller.MountAsync(project.Id, MountTarget.DiskRoot, null, DateTime.MaxValue);
            var drive = client.FspDrive;
            await Until(() => FspList(drive, "\\")?.Contains("Project A") == true, "the project is on the drive");
            await Until(() => FspList(drive, "\\Project A")?.Contains("Docs") == true, "the folder is listed");

            // Made and written through the drive (WinFsp's buffers are native memory), read back,
            // and sent with its content.
            var written = Encoding.UTF8.GetBytes("written");
            // WinFsp reads and writes through native memory, so a 64-byte block is allocated and
            // freed in finally even when an assertion fails.
            var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(64);
            try
            {
                // The arguments after the path are passed as given. Create hands back the node and
                // descriptor used for the write and close below.
                Assert.Equal(FileSystemBase.STATUS_SUCCESS, drive.Create("\\Project A\\Docs\\new.txt", 0, 2, 0, null, 0, out var node, out var desc, out _, out _));
                System.Runtime.InteropServices.Marshal.Copy(written, 0, buffer, written.Length);
                // Writes at offset 0. The returned file info must report the file size as 7, the
                // length of "written".
                Assert.Equal(FileSystemBase.STATUS_SUCCESS, drive.Write(node, desc, buffer, 0, (uint)written.Length, false, false, out var count, out var info));
                Assert.Equal((ulong)written.Length, info.FileSize);
                drive.Close(node, desc);

                // Reopened to read back what was written; count is the number of bytes actually
                // read into the buffer.
                Assert.Equal(FileSystemBase.STATUS_SUCCESS, drive.Open("\\Project A\\Docs\\new.txt", 0, 1, out node, out desc, out _, out _));
                Assert.Equal(FileSystemBase.STATUS_SUCCESS, drive.Read(node, desc, buffer, 0, 64, out count));
                var read = new byte[count];
                System.Runtime.InteropServices.Marshal.Copy(buffer, read, 0, read.Length);
                Assert.Equal("written", Encoding.UTF8.GetString(read));
                drive.Close(node, desc);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
            // The id is looked up on the storage queue, as the FUSE tests look items up.
            var newId = OnQueue(repository.Queue,
                () => ((ProjectFile)controller.GetProjectItemByPath(new[] { "Project A", "Docs", "new.txt" })).StorageItem.Id);
            await Until(() => repository.GetCachedObject(newId)?.ActualFileSnapshot.Files.Count == 1
                && repository.GetSynchronizationState(newId) == SynchronizationState.Synchronized, "the written file is sent");

            // Nothing is made at the top.
            Assert.Equal(FileSystemBase.STATUS_ACCESS_DENIED, drive.Create("\\loose.txt", 0, 2, 0, null, 0, out _, out _, out _, out _));
            Assert.Empty(client.Errors);
        }

        [Fact]
        public async Task The_Linux_client_mounts_the_persons_projects_on_each_start_and_sends_a_file_written_on_the_drive_keeping_its_first_version()
        {
            var person = await CreateDatabaseWithPersonAsync();
            using var client = new Client();
            // In Pilot, from the person's other client: a project with a folder holding a file, and
            // the person's settings: the project in their mount list (the MountedItems setting the
            // desktop client's projects explorer keeps), their .txt files locked while open for writing.
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            // Here the client plays the person's other client: it makes the project, file and
            // settings that the App later finds.
            client.Build($"{_url}/{Database}", PersonPassword, Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp"));
            var other = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => other.IsInitialized, "the repository is initialized");
            var otherRoot = other.GetObjects(new[] { DObject.RootId }).Single();
            await Until(() => otherRoot.DataState == DataState.Loaded, "the root is loaded");
            var (project, changeset) = NewProject(other.GetMetadata().Dto, otherRoot.Source.Clone(), person.Id, "Project A");
            other.Apply(changeset.Changes, "new project");
            var docsId = Guid.NewGuid();
            var planId = Guid.NewGuid();
            // A fixed UTC instant used as the file's creation and modification times; the drive
            // must show it as the file's last write time.
            var modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var modifier = other.NewModifier();
            modifier.CreateProjectFolder(docsId, project.Id, "Docs");
            modifier.CreateProjectFile(planId, docsId, "plan.txt").AddFile(new DocumentInfo("plan.txt", () => new MemoryStream(Encoding.UTF8.GetBytes("hello")),
                modified, modified, modified), new FileStorageProvider(client.Context.FileStorage));
            modifier.Apply();
            await Until(() => other.GetCachedObject(planId)?.LastChange > 0 && other.GetSynchronizationState(planId) == SynchronizationState.Synchronized,
                "the server saved the file");
            // The first version's file id, kept to check below that this version stays in the
            // history after the drive's edit.
            var firstFile = other.GetCachedObject(planId).ActualFileSnapshot.Files.Single().Id;
            var otherSettings = new SettingsProvider(other, other.StorageDispatcher);
            // The project is added to the mount list, and TXT is set as the personal auto-lock
            // extension list; the wait below requires both to be stored.
            other.MountedItems.AppendWith(new[] { project.Id });
            otherSettings.ChangePersonalSettingValue(ProjectionsRepository.SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey, "TXT");
            await Until(() => otherSettings.GetSettingValue(ProjectionsRepository.SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey).Personal == "TXT"
                && other.MountedItems.GetIds().Contains(project.Id), "the settings are stored");
            // The client leaves before the App logs in as the same person.
            client.Dispose();

            // 006's App on the headless platform (its UI thread runs the whole job), started as its
            // connection dialog's OK starts it: App.Connect on the stored settings; the drive is
            // mounted once the client core is ready.
            await HeadlessUnitTestSession.GetOrStartForAssembly(GetType().Assembly).Dispatch(async () =>
            {
                // The headless session's current application, the Linux App whose Connect, Storage
                // and ContextWrapper are used below.
                var app = (ThreeDStorageLinux.App)Avalonia.Application.Current;
                app.Settings.ConnectionSettings = new ConnectionParams { Server = $"{_url}/{Database}", UserName = PersonLogin, Password = PersonPassword.ConvertToSecureString() };
                // Connects on the stored settings and waits until the App has drive commands, then
                // returns the App's repository.
                async Task<ProjectionsRepository.ProjectionsRepository> Start()
                {
                    app.Connect();
                    await Until(() => app.Commands != null, "the drive is mounted");
                    return (ProjectionsRepository.ProjectionsRepository)app.ContextWrapper.GetRepository();
                }
                try
                {
                    // The Linux client started, then started again on its cache (as reconnecting
                    // does): the drive comes up with the project each time; the folder and file made in
                    // Pilot are listed and read there, the file dated as in Pilot.
                    await Start();
                    // File.Exists on the real mount point goes through the mounted file system,
                    // not through the drive's methods.
                    await Until(() => File.Exists(Path.Combine(app.Storage.MountPoint, "Project A", "Docs", "plan.txt")), "the file is on the drive");
                    app.Disconnect();
                    // Started again after Disconnect; the repository returned by this second start
                    // is the one used for the rest of the test.
                    var repository = await Start();
                    var storage = app.Storage;
                    var wrapper = app.ContextWrapper;
                    var plan = Path.Combine(storage.MountPoint, "Project A", "Docs", "plan.txt");
                    await Until(() => File.Exists(plan), "the file is on the drive again");
                    // A start on the cache mounts the drive before the server answers; the file's
                    // content comes from the server once the client is online.
                    using (var connection = wrapper.GetConnectionListener(new DummyDispatcher()))
                        await Until(() => connection.IsOnline, "the client is online");
                    Assert.Equal(new[] { "Docs" }, Directory.GetDirectories(Path.Combine(storage.MountPoint, "Project A")).Select(Path.GetFileName));
                    // The last write time is checked before and after the content is read, so
                    // reading must leave the date as it was in Pilot.
                    Assert.Equal(modified, File.GetLastWriteTimeUtc(plan));
                    Assert.Equal("hello", File.ReadAllText(plan));
                    Assert.Equal(modified, File.GetLastWriteTimeUtc(plan));

                    // Written with plain file IO on the drive (the session's open/close controllers hear of
                    // it): locked by the person while open; once closed, its content is sent, the lock is
                    // lifted and the first version stays in the history with its file.
                    using (var stream = new FileStream(plan, FileMode.Open, FileAccess.Write))
                    {
                        stream.Write(Encoding.UTF8.GetBytes("mine!"));
                        stream.Flush();
                        // The wait runs while the stream is still open: the lock must be in place
                        // and held by the person before the file is closed.
                        await Until(() => repository.GetCachedObject(planId).StateInfo.GetLockState() != DataClasses.LockState.None
                            && repository.GetCachedObject(planId).StateInfo.PersonId == person.Id, "the open file is locked by the person");
                    }
                    await Until(() => repository.GetCachedObject(planId).PreviousFileSnapshots.Count == 1
                        && repository.GetSynchronizationState(planId) == SynchronizationState.Synchronized, "the closed file is sent");
                    await Until(() => repository.GetCachedObject(planId).StateInfo.GetLockState() == DataClasses.LockState.None, "the closed file is unlocked");
                    // The history's single version keeps the original file id and names the person
                    // as creator; the current version has a new id and the 5 bytes of "mine!".
                    Assert.Equal(firstFile, repository.GetCachedObject(planId).PreviousFileSnapshots.Single().Files.Single().Id);
                    Assert.Equal(person.Id, repository.GetCachedObject(planId).PreviousFileSnapshots.Single().CreatorId);
                    Assert.NotEqual(firstFile, repository.GetCachedObject(planId).ActualFileSnapshot.Files.Single().Id);
                    Assert.Equal(5, repository.GetCachedObject(planId).ActualFileSnapshot.Files.Single().Size);

                    // The drive's context menu through its commands, as the client makes them: the drive's
                    // root offers the connection settings and quit only; a file's Lock item locks it for
                    // the person, whose menu then offers Unlock.
                    var commands = ThreeDStorageLinux.App.CreateDriveCommands(storage, wrapper, new ThreeDStorageLinux.LinuxPilotStorageDialogService(), client, client);
                    // Asks the commands to build the context menu for a path relative to the mount
                    // point, with "" for the root, and deserializes the protobuf MenuData they
                    // return.
                    List<MenuItemData> Menu(string path) =>
                        ProtoBuf.Serializer.Deserialize<MenuData>(new MemoryStream(commands.Invoke(CommandIds.BuildContextMenu, new[] { path }, ""))).Items;
                    // The root's menu has exactly these two commands, in this order.
                    Assert.Equal(new[] { CommandIds.ShowConnectionSettings, CommandIds.QuitClient }, Menu("").Select(x => x.CommandId));
                    Assert.DoesNotContain(Menu("Project A/Docs/plan.txt"), x => x.CommandId == CommandIds.Unlock);
                    var lockItem = Menu("Project A/Docs/plan.txt").Single(x => x.CommandId == CommandIds.Lock);
                    Assert.True(lockItem.IsEnabled);
                    commands.Invoke(lockItem.CommandId, new[] { "Project A/Docs/plan.txt" }, "");
                    await Until(() => repository.GetCachedObject(planId).StateInfo.GetLockState() != DataClasses.LockState.None
                        && repository.GetSynchronizationState(planId) == SynchronizationState.Synchronized, "the file is locked through its menu");
                    // The lock arrives asynchronously, so the menu is rebuilt until it offers
                    // Unlock; after that it must no longer offer Lock.
                    await Until(() => Menu("Project A/Docs/plan.txt").Any(x => x.CommandId == CommandIds.Unlock), "the menu offers Unlock");
                    Assert.DoesNotContain(Menu("Project A/Docs/plan.txt"), x => x.CommandId == CommandIds.Lock);

                    // 006's tray, as the App gives it the drive's commands: its menu is the drive root's
                    // (connection settings, quit), each item running its command; quit asks the client to exit.
                    var tray = new LinuxTrayController(new ThreeDStorageLinux.ApplicationViewModel(client, client), new ThreeDStorageLinux.UiThreadDispatcher());
                    tray.Commands = commands;
                    var items = tray.TrayIcon.Menu.Items.OfType<NativeMenuItem>().ToList();
                    // The last item is run first; Exits must then be exactly 1, which shows that
                    // quit asks the client to exit.
                    items.Last().Command.Execute(null);
                    var trayMenu = items.Select(x => x.Header).ToList();
                    // The item headers are the resource captions for the account and exit
                    // commands.
                    Assert.Equal(new[] { ProjectionsRepository.Properties.Resources.lbAccount, ProjectionsRepository.Properties.Resources.ExitCommandCaption }, trayMenu);
                    Assert.Equal(1, client.Exits);
                    Assert.Empty(client.Errors);
                }
                finally
                {
                    // Disconnect runs in finally, so the App releases its drive even when an
                    // assertion fails.
                    app.Disconnect();
                }
                // The value only completes the dispatched function.
                return true;
            }, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// The task templates the programs register for the drive's "task from template" menu and the
        /// task lists (038's TasksNext observer, loaded on 006's context wrapper): a template saved in a
        /// folder under the templates root is listed with its saved task and the folder's name as path.
        /// </summary>
        [Fact]
        public async Task The_task_templates_observer_lists_a_template_saved_in_a_folder()
        {
            await CreateDatabaseWithPersonAsync();
            var cache = Path.Combine(_folder, "TemplatesCache");
            Directory.CreateDirectory(cache);
            using var client = new Client();
            // Application settings go to a store in the test's cache folder, under a fixed user
            // name and the "Pilot-Templates-Tests" name.
            LayoutSerializer.SetApplicationSettingsSerializer(new SettingsSerializer(new SettingsStoreFactory(new DriveUser(), cache),
                new CommonKnownTypeProvider(), "Pilot-Templates-Tests"));
            var wrapper = new LinuxContextWrapper(client.Connection, client, new DummyDispatcher());
            var built = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // BuildContext signals completion through the last callback, which completes built.
            wrapper.BuildContext(ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", PersonLogin, PersonPassword.ConvertToSecureString()),
                client, null, client, new Welletec.Pilot.Client.EventAggregator(), cache, () => built.SetResult(true));
            await built.Task.WaitAsync(TimeSpan.FromSeconds(30));
            var repository = (ProjectionsRepository.ProjectionsRepository)wrapper.GetRepository();
            // The templates root is loaded from the server before the folder and template are
            // created under it.
            var root = repository.GetObjects(new[] { DObject.TaskTemplateRootId }).Single();
            await Until(() => root.DataState == DataState.Loaded, "the templates root is loaded");

            var task = new DObject { Id = Guid.NewGuid(), TypeId = 12 };
            // The saved template is a single new task of type 12, which the observer must report
            // as the template's type.
            var saved = TaskTemplateSerializer.Serialize(new INChange[] { new DChange(null, task) },
                new Dictionary<int, INType> { [12] = new MType { Id = 12, Name = "task_simple" } });
            var folderId = Guid.NewGuid();
            var templateId = Guid.NewGuid();
            var modifier = repository.NewModifier();
            // The folder and template types are looked up by their full type names; the folder's
            // name attribute is "Checks", which becomes the template's path.
            modifier.CreateObject(folderId, DObject.TaskTemplateRootId, repository.GetType("Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5").Id)
                .SetAttribute("Task_template_folder_name_DC250687-50D3-40E9-8B9A-71ACD01D50F7", "Checks");
            modifier.CreateObject(templateId, folderId, repository.GetType("Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5").Id)
                .SetAttribute("Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC", "Drawing check")
                .SetAttribute("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", saved);
            modifier.Apply();

            var observer = new Welletec.Pilot.Client.TasksNext.TaskTemplatesObserver(new DummyDispatcher());
            // Before Load the observer lists nothing.
            Assert.Empty(observer.GetTemplates());
            observer.Load(wrapper);
            await Until(() => observer.GetTemplates().Any(), "the template is listed");
            var template = observer.GetTemplates().Single();
            Assert.Equal(templateId, template.Id);
            Assert.Equal("Drawing check", template.Name);
            // The path holds the folder's name, not its id; the id is reported separately as
            // FolderId.
            Assert.Equal(new[] { "Checks" }, template.Path);
            Assert.Equal(folderId, template.FolderId);
            Assert.Equal(12, template.Value.TypeId);
            Assert.Equal(task.Id, template.Value.Changes.Single().New.Id);
            // After Unload the observer lists nothing again.
            observer.Unload();
            Assert.Empty(observer.GetTemplates());
        }

        /// <summary>
        /// An extension filler reaching an existing item through GetItem: what it adds there lands in
        /// that item's submenu of the menu sent to the drive.
        /// </summary>
        [Fact]
        public void Items_added_through_GetItem_reach_the_named_items_submenu()
        {
            var builder = new PilotStorageMenuBuilder();
            // Builds a top item with a submenu holding one item that runs the Lock command.
            builder.AddItem("miCreate").CreateSubmenu().AddItem("miFolder").WithCommand(CommandIds.Lock);
            var extensionCommand = Guid.NewGuid();
            // GetItem finds the existing top item, and InsertItem at index 0 puts the extension's
            // item before the existing one in its submenu.
            builder.GetItem("miCreate").InsertItem("miExtension", 0).WithCommand(extensionCommand);
            // The menu sent to the drive has a single top item whose submenu runs the extension's
            // command first, then Lock.
            Assert.Equal(new[] { extensionCommand, CommandIds.Lock }, builder.ToMenuData().Items.Single().Subitems.Select(x => x.CommandId));
        }

        private sealed class NoListeners : IProjectItemStateListenerFactory
        {
            /// <summary>
            /// Gives no listeners for any storage.
            /// </summary>
            public IEnumerable<IProjectItemStateListener> CreateListeners(IPilotStorageInfo storage) => new IProjectItemStateListener[0];
        }

        private sealed class DriveUser : IUserNameProvider
        {
            /// <summary>
            /// A fixed user name for the settings store used by the template test.
            /// </summary>
            public string UserName => "ivanov";
        }
    }
}

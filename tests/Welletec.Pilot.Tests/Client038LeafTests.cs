using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.LocalCacheCleaner;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VirtualFileSystem;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's folders outside the central view-model cycle: the client's local cache clean queue.
    public class Client038LeafTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps test instances from sharing a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "leaf038-" + Guid.NewGuid());
        private readonly Welletec.Pilot.LocalStorage.LocalStorage _storage;
        private readonly FileStorage _files;

        public Client038LeafTests()
        {
            // The folder must exist before either storage creates its database files in it.
            Directory.CreateDirectory(_folder);
            // The object storage is opened first, as Context does; the file storage's upgrade reads it.
            _storage = new Welletec.Pilot.LocalStorage.LocalStorage(Path.Combine(_folder, "c.dbp"));
            // The file data lives under a "c" folder beside its own database, and the chunk sizes
            // follow the default strategy.
            _files = new FileStorage(Path.Combine(_folder, "c"), null, null, Path.Combine(_folder, "c.files.dbp"), new DefaultChunkSizeStrategy());
        }

        public void Dispose()
        {
            // The file storage is closed first, the reverse of the opening order, and both are
            // closed before the folder and their files are deleted.
            _files.Dispose();
            _storage.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes length bytes of a repeating pattern under a new id. The stream is disposed before
        /// the id is returned.
        /// </summary>
        private Guid Write(int length)
        {
            var id = Guid.NewGuid();
            using (var stream = _files.Create(id, FileStorageStream.Empty))
                stream.Write(Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray(), 0, length);
            return id;
        }

        /// <summary>
        /// The queue works in the background, so the result arrives only when it tells the drive
        /// which files it cleared. WaitAsync throws TimeoutException after 30 seconds, so a queue
        /// that never reports fails the test instead of hanging it.
        /// </summary>
        private async Task<List<Guid>> CleanAsync(List<Guid> files, FileSizeCondition condition, bool deleteFile)
        {
            var drive = DispatchProxy.Create<IPilotStorage, DriveProbe>();
            // The queue gets the storage through a factory, and here the factory always returns
            // the fixture's storage.
            using (var queue = new LocalCacheCleanQueue(() => _files, drive))
            {
                queue.Enqueue(new CleanOperationItem(files, condition, deleteFile));
                // The proxy instance is the DriveProbe, so casting it back exposes the Cleared
                // completion source.
                return await ((DriveProbe)(object)drive).Cleared.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// The cache dialog's "more than ..." choice: of the queued files only those whose size on
        /// disk meets the condition are deleted, and the drive is told exactly those.
        /// </summary>
        [Fact]
        public async Task CleanQueue_deletes_only_the_files_the_size_condition_picks_and_tells_the_drive()
        {
            // The three ids cover a large file, a small file and an id with no stored file.
            var big = Write(200_000);
            var small = Write(100);
            var missing = Guid.NewGuid();

            // With the condition size >= 100_000, the 200,000-byte file passes and the 100-byte
            // file fails. The missing id has no size at all, so only big is expected back.
            var cleared = await CleanAsync(new List<Guid> { big, small, missing }, size => size >= 100_000, true);

            Assert.Equal(new[] { big }, cleared);
            Assert.False(_files.Exists(big));
            Assert.True(_files.Exists(small));
        }

        /// <summary>
        /// Without deleting, a picked file keeps its entry in the storage and loses only its data.
        /// </summary>
        [Fact]
        public async Task CleanQueue_without_delete_keeps_the_file_and_clears_its_data()
        {
            var file = Write(200_000);

            // The condition accepts every size, and deleteFile false asks for the data to be
            // cleared while the file stays.
            var cleared = await CleanAsync(new List<Guid> { file }, size => true, false);

            Assert.Equal(new[] { file }, cleared);
            Assert.True(_files.Exists(file));
            // The file was written with 200,000 bytes, so a size on disk below 100,000 shows its
            // data was freed while its entry stayed.
            Assert.True(_files.GetFileSizeOnDisk(file) < 100_000);
        }

        /// <summary>
        /// The client's activity that adds a workflow's signature requests: a workflow whose tasks
        /// name no document to sign cancels the run instead of asking the signer for nothing.
        /// </summary>
        [Fact]
        public async Task CreateWorkflowSignatureRequests_cancels_when_the_workflow_names_no_document()
        {
            var services = new AutomationServiceProvider();
            var signers = DispatchProxy.Create<IDocumentSignerFactory, DriveProbe>();
            services.RegisterService(signers);
            var backend = DispatchProxy.Create<IModifierBackend, DriveProbe>();
            // The context's object carries only an id and no changes. The backend proxy answers
            // GetTypes with an empty dictionary and everything else with null.
            var context = new AutomationEventContext(new DObject { Id = Guid.NewGuid() }, new List<INChange>(), null, DateTime.UtcNow, Guid.NewGuid());

            await Assert.ThrowsAsync<AutomationCanceledException>(() =>
                new CreateWorkflowSignatureRequests().RunAsync(null, backend, context, services, TriggerType.Client));
            // The signer factory proxy records every call, so an empty list shows the run was
            // canceled before any signer was requested.
            Assert.Empty(((DriveProbe)(object)signers).Calls);
        }

        /// <summary>
        /// A temp file left in the old layout (no guid, no ~tmp) is renamed when its folder lists
        /// it; deleting it afterwards removes it, its attribute twin included.
        /// </summary>
        [Fact]
        public void TempFileStorage_deletes_an_old_layout_temp_file_once_its_folder_listed_it()
        {
            var folderId = Guid.NewGuid();
            var directory = Path.Combine(_folder, "TempFiles", folderId.ToString());
            Directory.CreateDirectory(directory);
            // The leading ~ and the missing guid make this the old layout, placed in the TempFiles
            // folder named by the folder id.
            File.WriteAllText(Path.Combine(directory, "~notes.txt"), "draft");
            var storage = new Welletec.Pilot.VirtualFileSystem.ProjectItems.TempFileStorage(_folder, Blank.Create<Welletec.Pilot.VirtualFileSystem.ProjectItems.IProjectItemStateChangedNotifier>(),
                Blank.Create<Welletec.Pilot.VirtualFileSystem.Settings.IStorageSettings>(), Blank.Create<Welletec.Pilot.Common.IContextThreadDispatcher>());
            var projectObject = Blank.Create<Welletec.Pilot.ProjectionsRepository.IObject>();
            ((Blank)(object)projectObject).Id = folderId;

            var folder = new Welletec.Pilot.VirtualFileSystem.ProjectItems.ProjectFolder(projectObject, Blank.Create<Welletec.Pilot.ProjectionsRepository.IVDriveProjectionsRepository>(),
                null, Blank.Create<IObjectsLoader>(), null, null, Blank.Create<Welletec.Pilot.VirtualFileSystem.ProjectItems.IProjectItemStateChangedNotifier>(), storage, null,
                Blank.Create<Welletec.Pilot.ProjectionsRepository.ITypeFilter>(), Blank.Create<Welletec.Pilot.VirtualFileSystem.Settings.IStorageSettings>(), Blank.Create<Welletec.Pilot.Common.IContextThreadDispatcher>());
            // Reading Children is what lists the folder, and exactly one TempFile is expected from
            // the single file.
            var tempFile = folder.Children.OfType<Welletec.Pilot.VirtualFileSystem.ProjectItems.TempFile>().Single();
            tempFile.Delete();

            // The search covers all subdirectories, so nothing may remain anywhere under the
            // folder's temp directory.
            Assert.Empty(Directory.GetFiles(directory, "*", SearchOption.AllDirectories));
        }

        public class Blank : DispatchProxy
        {
            public Guid Id;

            /// <summary>
            /// get_Id returns the settable Id, and a DChild list member returns a new empty list.
            /// Any other value-type return gets its default instance, and void or reference-type
            /// returns get null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "get_Id")
                    return Id;
                if (targetMethod.ReturnType == typeof(IReadOnlyList<DChild>))
                    return new List<DChild>();
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }

            public static T Create<T>() => DispatchProxy.Create<T, Blank>();
        }

        /// <summary>
        /// One probe class serves as the file drive, the signer factory and the modifier backend.
        /// Each test uses only the members its code calls.
        /// </summary>
        public class DriveProbe : DispatchProxy
        {
            /// <summary>
            /// Continuations run asynchronously, so the awaiting test does not resume on the
            /// queue's thread inside its NotifyFilesCleared call.
            /// </summary>
            public readonly TaskCompletionSource<List<Guid>> Cleared = new TaskCompletionSource<List<Guid>>(TaskCreationOptions.RunContinuationsAsynchronously);

            public readonly List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                if (targetMethod.Name == nameof(IModifierBackend.GetTypes))
                    return new Dictionary<int, INType>();
                // The cleared ids are copied into a list. TrySetResult ignores a second
                // notification instead of throwing.
                if (targetMethod.Name == nameof(IPilotStorage.NotifyFilesCleared))
                    Cleared.TrySetResult(((IEnumerable<Guid>)args[0]).ToList());
                return null;
            }
        }
    }

    // 038 SharingSettings: the access levels the sharing form offers, named by the built enum's members.
    public class Client038SharingLevelsTests
    {
        [Fact]
        public void OfferedLevelsAreDistinctRightsWithinFullAccessEndingWithIt()
        {
            // The level list exposes Count and an indexer, which the checks below rely on.
            var levels = Welletec.Pilot.Client.SharingSettings.UiAccessEnumAdapter.GetAccessLevelValues();

            Assert.Equal(levels.Count, levels.Distinct().Count());
            // A level equal to itself masked by Full has no bit outside Full.
            Assert.All(levels, level => Assert.Equal(level, level & AccessLevel.Full));
            Assert.Equal(AccessLevel.View, levels[1]);
            Assert.Equal(AccessLevel.Full, levels.Last());
        }
    }

    // 038 preview: the update mask XpsUpdateLogics gives the document preview as a version's files change.
    public class Client038XpsUpdateLogicsTests
    {
        /// <summary>
        /// Md5.Part1 is the only difference in content between two files, and each call gets a new
        /// body id.
        /// </summary>
        private static DFile Xps(long md5) => new DFile { Name = "a.xps", Body = new DFileBody { Id = Guid.NewGuid(), Md5 = new Md5 { Part1 = md5 } } };

        [Fact]
        public void ChangedDisplayFileIsReportedOnceAndNoDisplayFileAsksForDisplay()
        {
            var shown = Xps(1);
            var logics = new Welletec.Pilot.Client.XpsUpdateLogics(shown, new[] { shown });
            var changed = Xps(2);

            // The first call sees a display file whose checksum differs from the shown one and
            // asks for a display update.
            Assert.Equal(Welletec.Pilot.XpsRender.Tools.EUpdateFlag.UpdateDisplay, logics.GetUpdateMask(new[] { changed }, changed, new DValue[0]));
            // The same file a second time gives no update, so the logics remembers what it last
            // reported.
            Assert.Equal(Welletec.Pilot.XpsRender.Tools.EUpdateFlag.UpdateNone, logics.GetUpdateMask(new[] { changed }, changed, new DValue[0]));
            // A null display file again asks for a display update.
            Assert.Equal(Welletec.Pilot.XpsRender.Tools.EUpdateFlag.UpdateDisplay, logics.GetUpdateMask(new[] { changed }, null, new DValue[0]));
        }
    }

    // 038 options: the personal id list setting (GuidListSettings) the client edits by adding ids.
    public class Client038GuidListSettingsTests
    {
        /// <summary>
        /// Reads always return SettingValue.Null, subscriptions are ignored, and each write is
        /// recorded as key=value.
        /// </summary>
        private sealed class Settings : Welletec.Pilot.ProjectionsRepository.ISettingsProvider
        {
            public readonly List<string> Written = new List<string>();
            public Welletec.Pilot.ProjectionsRepository.ISettingValue GetSettingValue(string key) => Welletec.Pilot.ProjectionsRepository.SettingValue.Null;
            public void Subscribe(string key, Welletec.Pilot.ProjectionsRepository.ISettingsListener listener) { }
            public void Unsubscribe(string key, Welletec.Pilot.ProjectionsRepository.ISettingsListener listener) { }
            public void ChangePersonalSettingValue(string key, string value) => Written.Add(key + "=" + value);
        }

        /// <summary>
        /// The settings provider reports a dropped key with a null value; ids added afterwards are
        /// still written as the personal value.
        /// </summary>
        [Fact]
        public void IdsAddedAfterTheSettingWasDroppedAreWritten()
        {
            var settings = new Settings();
            var list = new Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures.GuidListSettings(settings, "Favorites");
            // A null value for the list's key plays the dropped setting.
            list.Notify("Favorites", null);
            var id = Guid.NewGuid();

            list.AppendWith(new[] { id });

            // Exactly one write is expected, and it holds only the new id.
            Assert.Equal(new[] { "Favorites=" + id }, settings.Written);
        }
    }
}

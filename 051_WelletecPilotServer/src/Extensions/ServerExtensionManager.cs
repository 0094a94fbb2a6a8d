/*
 * Loads and keeps the server's extension hosts for one database, drawing on two sources: C#
 * scripts from the metadata's automation config, which are compiled in memory, and extension
 * archives stored as objects under the extension root, which are unpacked into a per-database
 * folder and started from disk. InitAsync must run first. It stores the shared services that
 * RegisterInjections hands to every host, compiles scripts, starts any Development folder and then
 * syncs stored archives with the disk. All hosts live in one immutable list that is replaced
 * through ImmutableInterlocked, so Resolve and ListExtensions read a consistent snapshot while
 * OnMetadataChanged adds or removes script hosts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Security;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.ScriptCompiler;
using Welletec.Pilot.Server.Core.TempFileAccess;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;

namespace Welletec.Pilot.Server.Extensions
{
    public class ServerExtensionManager : IServerExtensionManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerExtensionManager));
        /// <summary>
        /// Folder under the application base directory; stored extensions go into a subfolder named
        /// after the database id.
        /// </summary>
        public const string SERVER_EXTENSION_DIRECTORY = "Extensions";
        public const string DEV_SERVER_EXTENSION_DIRECTORY = "Development";
        public const string SERVER_EXTENSION_EXTENSION = ".servext.dll";
        public const string SERVER_EXTENSION_SEARCH_PATTERN = "*" + SERVER_EXTENSION_EXTENSION;

        private readonly IServerStorageReader _reader;
        private readonly IFileArchiveAsync _fileArchive;
        private readonly IDatabaseConfigurationData _databaseConfiguration;
        private readonly string _tempPath;
        private readonly Guid _databaseId;
        /// <summary>
        /// Every running host, both compiled scripts and disk extensions; the list is never mutated
        /// in place, only swapped for a new list via ImmutableInterlocked.Update.
        /// </summary>
        private ImmutableList<ServerExtensionHostBase> _hosts = ImmutableList<ServerExtensionHostBase>.Empty;
        private IAsyncWorkingDaysCalculator _workingDaysCalculator;
        private IDatabaseBackend _backend;
        private IMetricsEvents _metricsEvents;
        private MType _extensionFolderType;
        private MType _serverExtensionType;
        private readonly CSharpCompiler _compiler;
        private IExternalTaskServiceAsync _externalTasksService;

        /// <summary>
        /// One stored extension object. Its Id is the string form of the body id of the first file
        /// in the object's actual snapshot, or of Guid.Empty when there is no file. The same Id
        /// names both the extension's folder and its marker file, so a new file body yields a new
        /// Id and a fresh folder.
        /// </summary>
        private class ServerExtension
        {
            public ServerExtension(DObject source)
            {
                Source = source;
                ArchiveFileId = Source.ActualFileSnapshot.Files.FirstOrDefault()?.Body.Id ?? Guid.Empty;
                Id = ArchiveFileId.ToString();
            }

            public DObject Source { get; }
            public Guid ArchiveFileId { get; }
            public string Id { get; }
        }

        public ServerExtensionManager(IServerStorageReader reader, IFileArchiveAsync fileArchive, IDatabaseConfigurationData databaseConfiguration, Func<string> tempPathFactory, Guid databaseId)
        {
            _reader = reader;
            _fileArchive = fileArchive;
            _databaseConfiguration = databaseConfiguration;
            _tempPath = tempPathFactory();
            _databaseId = databaseId;

            string tempCompilerPath = Path.GetTempPath();
            _compiler = new CSharpCompiler(tempCompilerPath);
        }

        /// <summary>
        /// The four services must be stored before OnMetadataChanged runs, because Compile passes
        /// them into each script host through RegisterInjections.
        /// </summary>
        public async Task InitAsync(IMetricsEvents metricsEvents, IAsyncWorkingDaysCalculator workingDaysCalculator, IDatabaseBackend backend, IExternalTaskServiceAsync externalTasksService)
        {
            _metricsEvents = metricsEvents;
            _workingDaysCalculator = workingDaysCalculator;
            _backend = backend;
            _externalTasksService = externalTasksService;
            var metadata = await _reader.LoadMetadataAsync();
            OnMetadataChanged(metadata);

            _extensionFolderType = metadata.Types.FirstOrDefault(t => t.Name.Equals("Extension_folder"));
            _serverExtensionType = metadata.Types.FirstOrDefault(t => t.Name.Equals("$PilotServerExtension"));
            // If either type is absent from the metadata, neither dev nor stored extensions are
            // started, while the script hosts compiled just above stay running.
            if (_extensionFolderType == null || _serverExtensionType == null)
                return;

            StartDevExtensions();
            var extensions = await GetExtensionsAsync();
            try
            {
                // Failures while syncing and starting stored extensions are logged rather than
                // thrown, so InitAsync still completes.
                ProcessExtensions(extensions);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Script hosts are matched by their (Name, CSharpCode) pair. For example, running hosts
        /// for (A, c1) and (B, c2) with new active scripts (A, c1') and (B, c2) dispose A's host,
        /// keep B's, and compile (A, c1'). A script that becomes paused drops out of the new set,
        /// so its host is disposed too.
        /// </summary>
        public void OnMetadataChanged(INMetadata metadata)
        {
            var extensionsForChange = _hosts.OfType<CompiledScriptExtensionHost>().ToList();
            var oldCodeFromExtensions
                = extensionsForChange.Select(x => (x.Name, x.CSharpCode)).AsHashSet();

            var newScriptsHashSet = metadata.AutomationConfig
                .Where(x => !x.IsPaused)
                .Select(x => (x.Name, x.CSharpCode))
                .AsHashSet();

            var oldOutdatedScripts = extensionsForChange
                .Where(x => !newScriptsHashSet.Contains((x.Name, x.CSharpCode)))
                .ToList();

            foreach (var host in oldOutdatedScripts)
            {
                host.Dispose();
                ImmutableInterlocked.Update(ref _hosts, h => h.Remove(host));
            }

            var newScripts = newScriptsHashSet.Except(oldCodeFromExtensions);
            foreach (var (name, code) in newScripts)
            {
                // Scripts with null or empty code get no host. A compile failure also yields null
                // and adds nothing; because the pair is then not tracked, it is compiled again on
                // every later metadata change.
                if (string.IsNullOrEmpty(code))
                    continue;

                var host = Compile(name, code, _databaseConfiguration.EnableCSharpScriptDebug, _metricsEvents);
                if (host != null)
                    ImmutableInterlocked.Update(ref _hosts, h => h.Add(host));
            }
        }

        /// <summary>
        /// Compilation errors are logged at Info level, one diagnostic per line, and yield null. A
        /// successful emit without an assembly throws out of this method, because that check sits
        /// outside the try.
        /// </summary>
        private CompiledScriptExtensionHost Compile(string name, string code, bool allowDebug, IMetricsEvents metricsEvents)
        {
            var result = _compiler.Compile(code, allowDebug ? CompilerMode.ClassicWithDebug : CompilerMode.Classic);

            if (result.EmitResult.Success is false)
            {
                Logger.Info($"Script {name} compilation errors: {Environment.NewLine}" +
                                 $"{string.Join(Environment.NewLine, result.EmitResult.Diagnostics)}");
                return null;
            }

            if (result.Assembly == null)
                throw new InvalidOperationException("Emit success but assembly is null");

            CompiledScriptExtensionHost scriptExtensionHost = null;

            try
            {
                // Each script host gets its own container filled with the shared services; if
                // constructing or initialising the host throws, the partly built host is disposed
                // and null is returned.
                var exportsContainer = new ExportsContainer();
                RegisterInjections(exportsContainer);

                scriptExtensionHost = new CompiledScriptExtensionHost(name, code, result.Assembly);
                scriptExtensionHost.Init(exportsContainer);

                return scriptExtensionHost;
            }
            catch (Exception ex)
            {
                scriptExtensionHost?.Dispose();
                Logger.Error($"Script {name} loading failed", ex);
            }

            return null;
        }

        private async Task<List<ServerExtension>> GetExtensionsAsync()
        {
            var extensions = new List<ServerExtension>();
            await TraverseChildrenAsync(DObject.ExtensionRootId, extensions);
            return extensions;
        }

        /// <summary>
        /// Folder-typed children are descended into recursively, and server-extension-typed
        /// children are loaded and collected; any other child type is ignored. An object that loads
        /// as null is skipped along with its subtree.
        /// </summary>
        private async Task TraverseChildrenAsync(Guid extensionFolderId, ICollection<ServerExtension> extensions)
        {
            var parent = await _reader.LoadObjectAsync(extensionFolderId);
            if (parent == null)
                return;

            foreach (var child in parent.Children)
            {
                if (child.TypeId == _extensionFolderType.Id)
                    await TraverseChildrenAsync(child.ObjectId, extensions);
                else if (child.TypeId == _serverExtensionType.Id)
                {
                    var childObj = await _reader.LoadObjectAsync(child.ObjectId);
                    if (childObj != null)
                        extensions.Add(new ServerExtension(childObj));
                }
            }
        }

        /// <summary>
        /// Syncs the per-database folder with the stored extensions. With no extensions, the whole
        /// folder is deleted. Otherwise a subfolder survives only if its name matches an extension
        /// Id and it holds a marker file of the same name; every other subfolder is deleted, and a
        /// matching subfolder without a marker is extracted again.
        /// </summary>
        private void ProcessExtensions(List<ServerExtension> extensions)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;

            var extensionsDirPath = Path.Combine(dir, SERVER_EXTENSION_DIRECTORY, _databaseId.ToString());
            var extensionsDirInfo = new DirectoryInfo(extensionsDirPath);
            if (!extensions.Any())
            {
                if (Directory.Exists(extensionsDirPath))
                    Directory.Delete(extensionsDirPath, recursive: true);
            }
            else
            {
                if (!Directory.Exists(extensionsDirPath))
                    Directory.CreateDirectory(extensionsDirPath);

                var oldExtensionDirs = extensionsDirInfo.GetDirectories()
                    .ToDictionary(d => d.Name, d => d);

                var extensionsWithoutChanges = new List<ServerExtension>();
                var newExtensions = new List<ServerExtension>();
                foreach (var extension in extensions)
                {
                    if (oldExtensionDirs.Keys.Contains(extension.Id))//we already have extension dir for this ext
                    {
                        var di = oldExtensionDirs[extension.Id];
                        var markerPath = Path.Combine(di.FullName, extension.Id);
                        if (File.Exists(markerPath)) 
                        {
                            extensionsWithoutChanges.Add(extension);
                            // Removing the entry keeps this folder out of the deletion loop below,
                            // whereas a matching folder without a marker stays in the dictionary
                            // and is deleted before re-extraction.
                            oldExtensionDirs.Remove(extension.Id);
                        }
                        else
                        {
                            newExtensions.Add(extension);
                        }
                    }
                    else
                    {
                        newExtensions.Add(extension);
                    }
                }

                // Deletion must precede LoadExtensions, because CopyDirectory creates files with
                // FileInfo.CopyTo, which throws when a target file already exists.
                foreach (var oldDir in oldExtensionDirs)//what remains -- delete
                    Directory.Delete(oldDir.Value.FullName, recursive: true);
                
                var loadedExtensions = LoadExtensions(extensionsDirPath, newExtensions);

                // Only extensions that are unchanged or freshly extracted reach the map; ones that
                // failed to load are left out.
                var extensionsMap = extensionsWithoutChanges.Concat(loadedExtensions).ToDictionary(e => e.Id, e => e.Source);

                if (extensionsMap.Any())
                    StartExtensions(extensionsDirInfo, extensionsMap);
            }
        }

        /// <summary>
        /// Each archive is extracted into a temp folder named by the Id and copied into the
        /// extension folder; the temp copy is then deleted and only after that is the marker
        /// written, so a marker exists only after a complete copy. Per-extension errors are logged
        /// and that extension is left out of the result, and an archive with no entries is skipped
        /// without a marker.
        /// </summary>
        private IEnumerable<ServerExtension> LoadExtensions(string extensionsDir, IEnumerable<ServerExtension> extensions)
        {
            var extList = new List<ServerExtension>();
            foreach (var ext in extensions)
            {
                try
                {
                    var tempDir = Path.Combine(_tempPath, ext.Id);
                    var extDir = Path.Combine(extensionsDir, ext.Id);
                    var markerPath = Path.Combine(extDir, ext.Id);
                    using (var fileStreamReader = _fileArchive.OpenReadAsync(ext.ArchiveFileId, AdminFileAccess.Instance).GetAwaiter().GetResult())
                    using (var archive = new ZipArchive(fileStreamReader, ZipArchiveMode.Read))
                    {
                        if(archive.Entries.Any() != true)
                        {
                            continue;
                        }

                        // The trailing separator matters for the prefix check below: with root
                        // /tmp/abc/, an entry ../abcd/f resolves to /tmp/abcd/f, which would pass
                        // a check against /tmp/abc but fails against /tmp/abc/.
                        var tempRoot = Path.GetFullPath(tempDir);
                        if (!tempRoot.EndsWith(Path.DirectorySeparatorChar))
                            tempRoot += Path.DirectorySeparatorChar;

                        foreach (var entry in archive.Entries)
                        {
                            var extractedName = Path.GetFullPath(Path.Combine(tempRoot, entry.FullName));
                            // Any entry that resolves outside the extraction root aborts this
                            // extension with an IOException, which the catch below logs.
                            if (!extractedName.StartsWith(tempRoot, StringComparison.Ordinal))
                                throw new IOException($"Archive entry {entry.FullName} is outside of the extraction directory");
                            var dir = Path.GetDirectoryName(extractedName);
                            Directory.CreateDirectory(dir);
                            // An entry with an empty Name is a directory entry in the archive, so
                            // only its folder is created.
                            if (string.IsNullOrEmpty(entry.Name))
                                continue;
                            using (var entryStream = entry.Open())
                            using (var fileStream = File.Create(extractedName))
                                entryStream.CopyTo(fileStream);
                        }
                    }

                    //для dev_extensions -- может быть только папка без маркера
                    //для extensions есть маркер, по которому файлы будет удалены, если пришли новые, а маркер - нет
                    //запуск экстеншенов в продакшне без маркера который мы ставим тут - не произойдёт
                    CopyDirectory(tempDir, extDir);
                    Directory.Delete(tempDir, recursive: true);

                    // The marker is an empty file named after the Id inside the extension folder;
                    // ProcessExtensions looks for it on the next start.
                    File.Create(markerPath).Dispose();
                    extList.Add(ext);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            return extList;
        }

        /// <summary>
        /// Recursively copies all files and subfolders; CopyTo without overwrite throws if a file
        /// already exists at the destination.
        /// </summary>
        private static void CopyDirectory(string sourcePath, string destinationPath)
        {
            var dir = new DirectoryInfo(sourcePath);

            Directory.CreateDirectory(destinationPath);

            foreach (FileInfo file in dir.EnumerateFiles())
            {
                string targetFilePath = Path.Combine(destinationPath, file.Name);
                file.CopyTo(targetFilePath);
            }

            foreach (DirectoryInfo subDir in dir.EnumerateDirectories())
            {
                string newDestinationDir = Path.Combine(destinationPath, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }

        /// <summary>
        /// Starts a host for every subfolder of the given folder, not just those in the map, and
        /// all hosts share one container that is disposed after the loop. The map supplies the
        /// source object whose snapshot creation time goes to the host. Folders without an entry
        /// get a new DObject instead, which is true of all dev folders because their map is null.
        /// </summary>
        private void StartExtensions(DirectoryInfo extensionsDirInfo, IReadOnlyDictionary<string, DObject> extensionsMap)
        {
            using (var exportsContainer = new ExportsContainer())
            {
                RegisterInjections(exportsContainer);
                try
                {
                    // Errors enumerating the folder itself, such as a missing folder or denied
                    // access, are caught by the outer handler and logged.
                    foreach (var extensionInfo in (extensionsDirInfo.GetDirectories()))
                    {
                        ServerExtensionHost extensionHost = null;
                        // A host that fails to initialise is disposed and logged, and the
                        // remaining folders are still tried.
                        try
                        {
                            DObject source;
                            source = extensionsMap != null && extensionsMap.TryGetValue(extensionInfo.Name, out var s)
                                ? s
                                : new DObject();
                            
                            extensionHost = new ServerExtensionHost(
                                extensionInfo.FullName, 
                                SERVER_EXTENSION_SEARCH_PATTERN,
                                source.ActualFileSnapshot.Created);
                            extensionHost.Init(exportsContainer);
                            ImmutableInterlocked.Update(ref _hosts, h => h.Add(extensionHost));
                        }
                        catch (Exception e)
                        {
                            extensionHost?.Dispose();
                            Logger.Error(e);
                        }
                    }
                }
                catch (Exception ex) when (ex is DirectoryNotFoundException or SecurityException or UnauthorizedAccessException)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Every host, whether script or disk based, receives the same four services stored by
        /// InitAsync.
        /// </summary>
        private void RegisterInjections(ExportsContainer exportsContainer)
        {
            exportsContainer.Register<IMetricsEvents>(_metricsEvents);
            exportsContainer.Register<IAsyncWorkingDaysCalculator>(_workingDaysCalculator);
            exportsContainer.Register<IDatabaseBackend>(_backend);
            exportsContainer.Register<IExternalTaskServiceAsync>(_externalTasksService);
        }

        /// <summary>
        /// The Development folder is optional; when it is present, its subfolders are started as
        /// they are, with no marker check, unlike stored extensions.
        /// </summary>
        private void StartDevExtensions()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;

            var extensionsDirPath = Path.Combine(dir, DEV_SERVER_EXTENSION_DIRECTORY);
            if (!Directory.Exists(extensionsDirPath))
                return;

            var extensionsDirInfo = new DirectoryInfo(extensionsDirPath);
            StartExtensions(extensionsDirInfo, null);
        }

        /// <summary>
        /// Concatenates matches from each host in list order; the query is lazy, but it runs over
        /// the list snapshot read when Resolve was called.
        /// </summary>
        public IEnumerable<T> Resolve<T>() where T : class
        {
            return _hosts.SelectMany(x => x.Resolve<T>());
        }

        public IEnumerable<ServerExtensionInfo> ListExtensions()
        {
            // Only disk-based hosts are listed, so script hosts are excluded; null infos are
            // dropped and the result is materialised.
            return _hosts.OfType<ServerExtensionHost>().Select(x => x.GetExtensionInfo()).Where(x => x != null).ToList();
        }

        public void Dispose()
        {
            foreach (var host in _hosts)
            {
                host.Dispose();
            }

            _compiler.Dispose();
        }
    }
}

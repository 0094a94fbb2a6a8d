/*
 * Loads, starts and tracks two kinds of server plug-ins for one database: C# automation scripts
 * compiled from metadata, and zipped extension packages stored in the database's extension folder
 * tree. InitAsync stores the services to inject and compiles scripts through OnMetadataChanged. It
 * then starts whatever is in the development directory, unpacks new or changed packages under
 * Extensions/<database id> beside the application, and starts one host per subdirectory there. All
 * hosts share one immutable list that is swapped atomically, so Resolve and ListExtensions
 * enumerate a consistent snapshot. Injected services and the two folder types are set only by
 * InitAsync, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.ScriptCompiler;
using log4net;
using ExportsContainer = Welletec.Pilot.Common.Extensions.ExportsContainer;

namespace Welletec.Pilot.Server.Extensions
{
    /// <summary>
    /// Серверные расширения. 
    /// </summary>
    /// <remarks>
    /// При вызове InitAsync компилируются и запускаются скрипты автоматизации из метаданных,
    /// а также загружаются и запускаются расширения, которые лежат в папке расширений базы данных на сервере
    /// </remarks>
    public class ServerExtensionManager :  IServerExtensionManager, IMetadataChangedListener
    {
        public const string SERVER_EXTENSION_DIRECTORY = "Extensions";
        public const string DEV_SERVER_EXTENSION_DIRECTORY = "Development";
        public const string SERVER_EXTENSION_EXTENSION = ".servext.dll";
        public const string SERVER_EXTENSION_SEARCH_PATTERN = "*.servext.dll";
        private readonly IServerStorageReader _reader;
        private readonly IFileArchiveAsync _fileArchive;
        private readonly IDatabaseConfigurationData _databaseConfiguration;
        /// <summary>
        /// Root directory for unpacking archives before they are copied into place. It is taken
        /// once from the factory and is separate from the compiler's directory.
        /// </summary>
        private readonly string _tempPath;
        private readonly Guid _databaseId;

        /// <summary>
        /// Set by InitAsync and handed to every script and extension through RegisterInjections.
        /// </summary>
        private IAsyncWorkingDaysCalculator _workingDaysCalculator;
        private IDatabaseBackend _backend;
        private IMetricsEvents _metricsEvents;

        /// <summary>
        /// Holds compiled script hosts and file extension hosts together. Every change goes through
        /// ImmutableInterlocked.Update, so readers always enumerate a complete list.
        /// </summary>
        private ImmutableList<ServerExtensionHostBase> _hosts = ImmutableList<ServerExtensionHostBase>.Empty;

        /// <summary>
        /// Looked up by name in InitAsync. The folder walk needs both to be non-null, which
        /// InitAsync checks before starting the walk.
        /// </summary>
        private MType _extensionFolderType;
        private MType _serverExtensionType;

        private static readonly log4net.ILog Logger = LogManager.GetLogger(typeof(ServerExtensionManager));
        private readonly CSharpCompiler _compiler;
        private IExternalTaskServiceAsync _externalTasksService;


        /// <summary>
        /// Stores collaborators only; nothing is loaded until InitAsync. The temp path factory is
        /// called once, here.
        /// </summary>
        public ServerExtensionManager(IServerStorageReader reader, IFileArchiveAsync fileArchive, IDatabaseConfigurationData databaseConfiguration, Func<string> tempPathFactory, Guid databaseId)
        {
            _reader = reader;
            _fileArchive = fileArchive;
            _databaseConfiguration = databaseConfiguration;
            _tempPath = tempPathFactory();
            _databaseId = databaseId;


            // The compiler works in the system temp directory, not in the path from the factory.
            var tempPath = Path.GetTempPath();
            _compiler = new CSharpCompiler(tempPath);
        }


        public async Task InitAsync(IMetricsEvents metricsEvents, IAsyncWorkingDaysCalculator workingDaysCalculator, IDatabaseBackend backend, IExternalTaskServiceAsync externalTasksService)
        {
            // These must be assigned before OnMetadataChanged runs, because Compile registers them
            // into each script's container. Scripts compiled earlier would receive unset values.
            _metricsEvents = metricsEvents;
            _workingDaysCalculator = workingDaysCalculator;
            _backend = backend;
            _externalTasksService = externalTasksService;

            var metadata = await _reader.LoadMetadataAsync();
            // Scripts start even if the extension types below are missing, because this call comes
            // before that check.
            OnMetadataChanged(metadata);

            _extensionFolderType = metadata.Types.FirstOrDefault(t => t.Name.Equals("Extension_folder"));
            _serverExtensionType = metadata.Types.FirstOrDefault(t => t.Name.Equals("$PilotServerExtension"));

            // Without either type the walk cannot classify children, so neither development nor
            // database extensions start.
            if (_extensionFolderType == null || _serverExtensionType == null)
                return;

            // Development hosts start first and go into the same host list as the database ones.
            StartDevExtensions();

            // Errors while walking the folder tree are not caught here and fail InitAsync. Only
            // unpacking and starting errors are logged and swallowed.
            var extensions = await GetExtensionsAsync();
            try
            {
                ProcessExtensions(extensions);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <inheritdoc />
        public void OnMetadataChanged(INMetadata metadata)
        {
            // Hosts are matched by (name, code) pairs, so an edited script counts as removed and
            // then added. If script A's code changes, its old pair is missing from the new set, so
            // its host is disposed. Its new pair is missing from the current set, so it is
            // compiled.
            var currentScripts = _hosts.OfType<CompiledScriptExtensionHost>().ToList();
            var currentScriptsHashSet = currentScripts
                .Select(x => (name: x.Name, code: x.CSharpCode))
                .AsHashSet();

            // Paused scripts are left out, so pausing a script disposes its running host on the
            // next call.
            var newScriptsHashSet = metadata.AutomationConfig.Where(x => !x.IsPaused).Select(x => (name: x.Name, code: x.CSharpCode)).AsHashSet();

            // The stale hosts are picked from the snapshot taken above, not from the live list
            // that the loop changes.
            foreach (var host in currentScripts.Where(x => !newScriptsHashSet.Contains((x.Name, x.CSharpCode))).ToList())
            {
                host.Dispose();
                ImmutableInterlocked.Update(ref _hosts, h => h.Remove(host));
            }

            foreach (var script in newScriptsHashSet.Except(currentScriptsHashSet))
            {
                if (string.IsNullOrEmpty(script.code))
                    continue;

                var host = Compile(script.name, script.code, _databaseConfiguration.EnableCSharpScriptDebug, _metricsEvents);
                // A script that fails to compile or load is not added. Its pair is then absent
                // from the current set, so it is compiled again on the next metadata change.
                if (host != null)
                {
                    ImmutableInterlocked.Update(ref _hosts, h => h.Add(host));
                }
            }
        }

        /// <summary>
        /// Builds one script host. It compiles in Debug or Release according to the database
        /// setting, gives the host a fresh container holding the injected services, and initialises
        /// it. It returns null on compile errors (logged at Info) or on a load failure (logged as
        /// an error), disposing any host already created.
        /// </summary>
        private CompiledScriptExtensionHost Compile(string name, string code, bool allowDebug, IMetricsEvents metricsEvents)
        {
            var result = _compiler.Compile(code, allowDebug ? CompilerMode.Debug : CompilerMode.Release);
            if (!result.EmitResult.Success)
            {
                Logger.Info($"Script {name} compilation errors: {Environment.NewLine}{string.Join(Environment.NewLine, result.EmitResult.Diagnostics)}");
                return null;
            }

            if(result.Assembly == null)
                throw new InvalidOperationException("Emit success but assembly is null");

            CompiledScriptExtensionHost extensionHost = null;
            try
            {
                var exportsContainer = new ExportsContainer();
                RegisterInjections(exportsContainer);
                extensionHost = new CompiledScriptExtensionHost(name, code, result.Assembly);
                extensionHost.Init(exportsContainer);
                return extensionHost;
            }
            catch (Exception exception)
            {
                extensionHost?.Dispose();
                Logger.Error($"Script {name} loading failed", exception);
                return null;
            }
        }

        /// <summary>
        /// Describes one extension object found in the folder tree. Its Id is the string form of
        /// the first file body id in the actual snapshot, or of Guid.Empty when there are no files.
        /// That Id names both the extension's directory and its marker file, so a new file body
        /// gives a new directory and the package is unpacked again.
        /// </summary>
        class ServerExtension
        {
            public ServerExtension(DObject source)
            {
                Source = source;
                ArchiveFileId = Source.ActualFileSnapshot.Files
                    .FirstOrDefault()?.Body.Id ?? Guid.Empty;
                Id = ArchiveFileId.ToString();
            }

            public DObject Source { get; }
            public Guid ArchiveFileId { get; }
            public string Id { get; }
        }

        private async Task<List<ServerExtension>> GetExtensionsAsync()
        {
            var extensions = new List<ServerExtension>();
            await TraverseChildrenAsync(DObject.ExtensionRootId, extensions);
            return extensions;
        }

        /// <summary>
        /// Walks the tree depth-first from the given folder. Folder-type children are descended
        /// into, extension-type children are loaded and collected, and other children are ignored.
        /// Objects that fail to load are skipped.
        /// </summary>
        private async Task TraverseChildrenAsync(Guid extensionFolderId, ICollection<ServerExtension> extensions)
        {
            var folder = await _reader.LoadObjectAsync(extensionFolderId);
            if (folder == null)
                return;

            foreach (var child in folder.Children)
            {
                if (child.TypeId == _extensionFolderType.Id)
                {
                    await TraverseChildrenAsync(child.ObjectId, extensions);
                }
                else if (child.TypeId == _serverExtensionType.Id)
                {
                    var extensionObject = await _reader.LoadObjectAsync(child.ObjectId);
                    if (extensionObject != null)
                        extensions.Add(new ServerExtension(extensionObject));
                }
            }
        }

        private void ProcessExtensions(List<ServerExtension> extensions)
        {
            // One directory per database, under the application's Extensions folder.
            var extensionsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SERVER_EXTENSION_DIRECTORY, _databaseId.ToString());
            var extensionsDirInfo = new DirectoryInfo(extensionsDir);

            // With no extension objects the whole directory is removed, so packages left from
            // earlier runs never start.
            if (!extensions.Any())
            {
                if (Directory.Exists(extensionsDir))
                    Directory.Delete(extensionsDir, true);
                return;
            }

            if (!Directory.Exists(extensionsDir))
                Directory.CreateDirectory(extensionsDir);

            // Existing subdirectories keyed by name. Entries still present after the loop below
            // are deleted.
            var dirMap = extensionsDirInfo.GetDirectories().ToDictionary(d => d.Name, d => d);

            var noChangedExtensions = new List<ServerExtension>();
            var newOrChangedExtensions = new List<ServerExtension>();

            foreach (var currentExtension in extensions)
            {
                if (dirMap.Keys.Contains(currentExtension.Id))
                {
                    // A subdirectory counts as up to date only if it holds the marker file named
                    // after its Id, which LoadExtensions writes last. Without the marker the
                    // directory stays in dirMap, is deleted below and is unpacked afresh.
                    if (File.Exists(Path.Combine(dirMap[currentExtension.Id].FullName, currentExtension.Id)))
                    {
                        noChangedExtensions.Add(currentExtension);
                        dirMap.Remove(currentExtension.Id);
                    }
                    else
                    {
                        newOrChangedExtensions.Add(currentExtension);
                    }
                }
                else
                {
                    newOrChangedExtensions.Add(currentExtension);
                }
            }

            // Removes directories of extensions that no longer exist and incomplete ones about to
            // be rewritten. CopyDirectory needs the destination cleared because it never
            // overwrites.
            foreach (var extensionDir in dirMap)
            {
                Directory.Delete(extensionDir.Value.FullName, true);
            }

            var newExtensions = LoadExtensions(extensionsDir, newOrChangedExtensions);
            // ToDictionary throws if two extensions share an Id. InitAsync catches and logs that
            // exception, and no database extension is started.
            var extensionsMap = noChangedExtensions.Concat(newExtensions)
                .ToDictionary(e => e.Id, e => e.Source);

            // StartExtensions starts every subdirectory present and uses this map only to look up
            // each one's source object.
            if (extensionsMap.Any())
                StartExtensions(extensionsDirInfo, extensionsMap);
        }

        /// <summary>
        /// Unpacks each archive into the temp path, copies it into the extensions directory and
        /// writes the marker file. Only extensions that complete all three steps are returned. A
        /// failure in one extension is logged and the others continue.
        /// </summary>
        private IEnumerable<ServerExtension> LoadExtensions(string extensionsDir, IEnumerable<ServerExtension> extensions)
        {
            var loadedExtensions = new List<ServerExtension>();
            foreach (var extension in extensions)
            {
                try
                {
                    var tempDir = Path.Combine(_tempPath, extension.Id);
                    var destinationDir = Path.Combine(extensionsDir, extension.Id);
                    var versionFile = Path.Combine(destinationDir, extension.Id);
                    // Blocks on the asynchronous open. The stream and archive are disposed before
                    // copying starts.
                    using (var file = _fileArchive.OpenReadAsync(extension.ArchiveFileId, AdminFileAccess.Instance).GetAwaiter().GetResult())
                    using (var archive = new ZipArchive(file, ZipArchiveMode.Read))
                    {
                        // An empty archive gets no directory or marker and is not returned, so it
                        // is tried again on the next start.
                        if (!archive.Entries.Any())
                            continue;

                        // The trailing separator stops a sibling such as <temp>/abcd from passing
                        // the prefix test for <temp>/abc.
                        var tempDirRoot = Path.GetFullPath(tempDir) + Path.DirectorySeparatorChar;
                        foreach (var entry in archive.Entries)
                        {
                            // Example: with tempDir /t/x, an entry named ../y/a.dll resolves to
                            // /t/y/a.dll, fails the check, and the whole extension is abandoned.
                            var destPath = Path.GetFullPath(Path.Combine(tempDir, entry.FullName));
                            if (!destPath.StartsWith(tempDirRoot, StringComparison.Ordinal))
                                throw new InvalidDataException($"Archive entry {entry.FullName} is outside of the extension directory");
                            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                            // Entries with an empty Name are directories; creating their path
                            // above is all they need.
                            if (string.IsNullOrEmpty(entry.Name))
                                continue;
                            using (var entryStream = entry.Open())
                            using (var fileStream = File.Create(destPath))
                            {
                                entryStream.CopyTo(fileStream);
                            }
                        }
                    }

                    CopyDirectory(tempDir, destinationDir);

                    // The temp copy is removed only after a successful copy; on failure it stays
                    // behind.
                    Directory.Delete(tempDir, true);

                    // version file in the end - all export will be written
                    File.Create(versionFile).Dispose();
                    loadedExtensions.Add(extension);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }

            return loadedExtensions;
        }

        /// <summary>
        /// Recursively copies files, then subdirectories. FileInfo.CopyTo does not overwrite, so an
        /// existing target file makes it throw.
        /// </summary>
        private static void CopyDirectory(string sourcePath, string destinationPath)
        {
            var dir = new DirectoryInfo(sourcePath);
            Directory.CreateDirectory(destinationPath);

            foreach (var file in dir.EnumerateFiles())
            {
                var targetFilePath = Path.Combine(destinationPath, file.Name);
                file.CopyTo(targetFilePath);
            }

            foreach (var subDir in dir.EnumerateDirectories())
            {
                var newDestinationDir = Path.Combine(destinationPath, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }

        /// <summary>
        /// Creates one ServerExtensionHost per subdirectory, searching it for *.servext.dll files,
        /// and adds each host that initialises to the host list. All hosts share one container of
        /// injected services, which is disposed when the loop ends. A failing host is disposed and
        /// logged, and the rest continue. The outer catch covers only errors listing the directory.
        /// </summary>
        private void StartExtensions(DirectoryInfo extensionsDirInfo, IReadOnlyDictionary<string, DObject> extensionsMap)
        {
            using (var exportsContainer = new ExportsContainer())
            {
                RegisterInjections(exportsContainer);
                try
                {
                    foreach (var dir in extensionsDirInfo.GetDirectories())
                    {
                        ServerExtensionHost extensionHost = null;
                        try
                        {
                            // Directories with no entry in the map, including every development
                            // directory where the map is null, get a new empty DObject. The
                            // creation time of that object's snapshot is passed to the host.
                            var extensionObject = extensionsMap != null && extensionsMap.TryGetValue(dir.Name, out var extensionInfo) ? extensionInfo : new DObject();
                            extensionHost = new ServerExtensionHost(dir.FullName, SERVER_EXTENSION_SEARCH_PATTERN, extensionObject.ActualFileSnapshot.Created);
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
                catch (Exception e) when (e is DirectoryNotFoundException || e is SecurityException || e is UnauthorizedAccessException)
                {
                    Logger.Error(e);
                }

            }
        }

        /// <summary>
        /// Scripts and packaged extensions both receive these same four services.
        /// </summary>
        private void RegisterInjections(ExportsContainer exportsContainer)
        {
            exportsContainer.Register(_metricsEvents);
            exportsContainer.Register(_workingDaysCalculator);
            exportsContainer.Register(_backend);
            exportsContainer.Register(_externalTasksService);
        }

        /// <summary>
        /// Starts whatever is in the Development folder beside the application, directly from disk.
        /// This path does not depend on the database, and there is no archive, marker or cleanup
        /// handling.
        /// </summary>
        private void StartDevExtensions()
        {
            var devExtensionDir =
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEV_SERVER_EXTENSION_DIRECTORY);

            if (!Directory.Exists(devExtensionDir))
                return;
            
            var devExtensionDirInfo = new DirectoryInfo(devExtensionDir);
            StartExtensions(devExtensionDirInfo, null);
        }

        /// <summary>
        /// Возвращает объекты согласно переданному типу
        /// </summary>
        /// <typeparam name="T">Тип, по которому происходит поиск объектов</typeparam>
        public IEnumerable<T> Resolve<T>() where T : class
        {
            // Reads the host list once, so the result reflects the hosts at call time. Each host
            // is asked for T only when the result is enumerated.
            return _hosts.SelectMany(x => x.Resolve<T>());
        }

        public IEnumerable<ServerExtensionInfo> ListExtensions()
        {
            // Lists only packaged and development extensions, not compiled scripts. Hosts that
            // return no info are dropped, and the list is materialised.
            return _hosts.OfType<ServerExtensionHost>().Select(x=>x.GetExtensionInfo()).Where(x=>x != null).ToList();
        }

        public void Dispose()
        {
            // Disposes every host in the current snapshot, then the compiler.
            foreach (var host in _hosts)
            {
                host.Dispose();
            }

            _compiler.Dispose();
        }
    }
}

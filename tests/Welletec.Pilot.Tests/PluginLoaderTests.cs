using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Commands;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Xunit;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The plug-in loader's rules: an extension folder holding a *.ext2.dll is loaded through MEF by
    /// 039's SingleDomainPluginLoader (what 076's ExtensionHost creates) with the services of a 076
    /// ExportsContainer (what the client's ExtensionsContainer fills; the job is PluginJobTests).
    /// </summary>
    public class PluginLoaderTests : IDisposable
    {
        // A plug-in as an extension author writes it: a command handler that takes the client's
        // event aggregator and task modifier, and counts the Loaded events it receives.
        private const string PluginSource = @"
using System;
using System.ComponentModel.Composition;
using System.Text;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Commands;

[Export(typeof(ICommandHandler))]
public class GreetingCommand : ICommandHandler, IHandle<LoadedEventArgs>
{
    private readonly ITaskModifier _taskModifier;
    private int _loaded;

    [ImportingConstructor]
    public GreetingCommand(IEventAggregator eventAggregator, ITaskModifier taskModifier)
    {
        _taskModifier = taskModifier;
        eventAggregator.Subscribe(this);
    }

    public Guid CommandId => new Guid(""5d1e8c8e-8f53-4c41-9b0e-6d1d3f2a4b11"");
    public string Description => ""greeting"";

    public void Handle(LoadedEventArgs message) => _loaded++;

    public byte[] Handle(byte[] args)
    {
        string modifier;
        try { _taskModifier.EditTaskById(Guid.Empty); modifier = ""edits""; }
        catch (NotSupportedException) { modifier = ""read-only""; }
        return Encoding.UTF8.GetBytes(""hello "" + Encoding.UTF8.GetString(args) + "", loaded "" + _loaded + "", "" + modifier);
    }
}";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "wp-plugins-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        // A folder whose extension misses a library it was built against: the loader throws the
        // type load failure naming the library (ExtensionHost logs it and rethrows it to the client
        // as PluginLoadException with these loader exceptions); a file that is no assembly is
        // passed over; the client's next folder, with a loader of its own, still loads.
        [Fact]
        public void BrokenExtensionIsReportedAndTheNextFolderStillLoads()
        {
            var broken = ExtensionFolder("broken");
            File.WriteAllBytes(Path.Combine(broken, "Dependent.ext2.dll"), CompileDependentPlugin("MissingLibrary"));
            using (var loader = new SingleDomainPluginLoader())
            {
                var error = Assert.Throws<ReflectionTypeLoadException>(() => loader.LoadPlugin(broken, "*.ext2.dll", ClientExports()));
                Assert.Contains(error.LoaderExceptions, e => e.Message.Contains("MissingLibrary"));
            }

            var next = ExtensionFolder("next");
            File.WriteAllBytes(Path.Combine(next, "Notes.ext2.dll"), Encoding.UTF8.GetBytes("not an assembly"));
            File.WriteAllBytes(Path.Combine(next, "Greeting.ext2.dll"), CompilePlugin("Greeting"));
            using (var loader = new SingleDomainPluginLoader())
            {
                loader.LoadPlugin(next, "*.ext2.dll", ClientExports());
                Assert.Single(loader.ResolveMany<ICommandHandler>());
            }
        }

        // A library an extension ships in its folder's x64 (or x86) subfolder is found by the
        // loader's assembly resolver, and the extension's data plug-in is handed on wrapped.
        [Fact]
        public void LibraryInTheExtensionsPlatformFolderIsResolved()
        {
            var folder = ExtensionFolder("platform");
            Directory.CreateDirectory(Path.Combine(folder, Environment.Is64BitProcess ? "x64" : "x86"));
            File.WriteAllBytes(Path.Combine(folder, Environment.Is64BitProcess ? "x64" : "x86", "PlatformLibrary.dll"), Compile("PlatformLibrary", LibrarySource));
            File.WriteAllBytes(Path.Combine(folder, "Dependent.ext2.dll"), CompileDependentPlugin("PlatformLibrary"));

            using var loader = new SingleDomainPluginLoader();
            loader.LoadPlugin(folder, "*.ext2.dll", ClientExports());

            Assert.Equal("CrossDomainDataPlugin", loader.ResolveMany<IDataPlugin>().Single().GetType().Name);
        }

        private const string LibrarySource = "public class LibraryBase { }";

        private static byte[] CompileDependentPlugin(string libraryName)
        {
            return Compile("Dependent" + libraryName + ".ext2",
                "[System.ComponentModel.Composition.Export(typeof(Welletec.Pilot.SDK.IDataPlugin))] public class DependentPlugin : LibraryBase, Welletec.Pilot.SDK.IDataPlugin { }",
                MetadataReference.CreateFromImage(Compile(libraryName, LibrarySource)));
        }

        private string ExtensionFolder(string name)
        {
            var folder = Path.Combine(_root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        // The loader's rules need no client service: each service is offered as a bare stand-in
        // (PluginJobTests loads a plug-in with the client's own).
        private static ExportsContainer ClientExports()
        {
            var exports = new ExportsContainer();
            exports.RegisterAsNew<ITaskModifier>(() => new PluginTaskModifier());
            Offer<ILicenseManager>(exports); Offer<IPluginProjectionsRepository>(exports); Offer<IPilotStorageCommandController>(exports);
            Offer<IObjectModifier>(exports); Offer<IConnectionStateProvider>(exports); Offer<IFileProvider>(exports);
            Offer<IPilotDialogService>(exports); Offer<IElementBookAutoFillWorker>(exports); Offer<SDK.ITransitionManager>(exports);
            Offer<SDK.Reports.IReportParameterProvider>(exports); Offer<SDK.Reports.IReportStorage>(exports); Offer<IPersonalSettings>(exports);
            Offer<ISearchService>(exports); Offer<IClientInfo>(exports); Offer<IXpsRender>(exports); Offer<IFileSaver>(exports);
            Offer<IXpsMerger>(exports); Offer<IXpsViewer>(exports); Offer<IDocumentExplorer>(exports); Offer<IDigitalSigner>(exports);
            Offer<IAttributeFormatParser>(exports); Offer<SDK.Common.WorkingDaysCalendar.IWorkingCalendarService>(exports);
            Offer<SDK.Common.WorkingDaysCalendar.IWorkingCalendarManager>(exports); Offer<ITypeConfigurationParser>(exports);
            Offer<ITaskTemplateParser>(exports); Offer<ICommandInvoker>(exports); Offer<IPluginExtensionsServiceProvider>(exports);
            Offer<IMessageBuilder>(exports); Offer<SDK.DocumentAnnotations.IDocumentMarkupsSerializer>(exports);
            // The client registers its own IXpsDigitalSigner (038 XpsDigitalSigner, desktop library), which 039's XpsDigitalSigner export needs.
            Offer<IXpsDigitalSigner>(exports);
            return exports;
        }

        internal static void Offer<T>(ExportsContainer exports) where T : class
        {
            exports.Register(DispatchProxy.Create<T, NotUsed>());
        }

        public class NotUsed : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                throw new NotSupportedException(targetMethod.Name);
            }
        }

        internal static byte[] Compile(string name, string source, params MetadataReference[] extra)
        {
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path)).Concat(extra);
            var compilation = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(source) }, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var stream = new MemoryStream();
            var result = compilation.Emit(stream);
            Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
            return stream.ToArray();
        }

        private static byte[] CompilePlugin(string name)
        {
            return Compile(name + ".ext2", PluginSource);
        }
    }

    /// <summary>
    /// The plug-in job against the server as the daemon builds it: the client core joined as the
    /// client joins it (ClientCoreJobTests.Client), a plug-in loaded by 039's loader with the
    /// exports 038's ExtensionsContainer.CreateExportsContainer registers, built from the same
    /// classes over that client core. It reads a project through the client's object modifier and
    /// saves a change to it while the object is observed as a plug-in's subscription observes it;
    /// the change reaches the server.
    /// </summary>
    public sealed class PluginJobTests : ServerTestBase
    {
        private const string PluginSource = @"
using System;
using System.ComponentModel.Composition;
using System.Text;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Commands;

[Export(typeof(ICommandHandler))]
public class CheckTitleCommand : ICommandHandler
{
    private readonly IObjectModifier _modifier;

    [ImportingConstructor]
    public CheckTitleCommand(IObjectModifier modifier)
    {
        _modifier = modifier;
    }

    public Guid CommandId => new Guid(""0b0f3a54-7f0e-4e43-8a39-3c1b8e1f6a21"");
    public string Description => ""check title"";

    public byte[] Handle(byte[] args)
    {
        var builder = _modifier.EditById(new Guid(args));
        var title = (string)builder.DataObject.Attributes[""$Title""];
        builder.SetAttribute(""$Title"", title + "" (checked)"");
        _modifier.Apply();
        return Encoding.UTF8.GetBytes(title);
    }
}";

        private static async Task Until(Func<bool> condition, string what)
        {
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition(), what);
        }

        [Fact]
        public async Task A_plugin_reads_an_object_and_its_change_reaches_the_server_while_the_object_is_observed()
        {
            var person = await CreateDatabaseWithPersonAsync();
            Directory.CreateDirectory(Path.Combine(_folder, "Cache"));
            using var client = new ClientCoreJobTests.Client();
            client.Build($"{_url}/{Database}", PersonPassword, Path.Combine(_folder, "Cache", Guid.NewGuid() + ".dbp"));
            var repository = await client.Repository.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Until(() => repository.IsInitialized, "the repository is initialized");
            var root = repository.GetObjects(new[] { DObject.RootId }).Single();
            await Until(() => root.DataState == DataState.Loaded, "the root is loaded");
            var (project, changeset) = NewProject(repository.GetMetadata().Dto, root.Source.Clone(), person.Id, "Project A");
            repository.Apply(changeset.Changes, "new project");
            await Until(() => repository.GetCachedObject(project.Id).LastChange > 0 && repository.GetSynchronizationState(project.Id) == SynchronizationState.Synchronized, "the project is saved");

            // A plug-in's subscription to the project: what 076's PluginObjectsRepository.SubscribeObjects
            // hands it (PluginObjectsRepository itself is in the desktop library).
            var observed = new System.Collections.Concurrent.ConcurrentQueue<IDataObject>();
            using var subscription = new ObservableDataObject(repository, new[] { project.Id }, new Common.DummyDispatcher());
            using var observer = subscription.Subscribe(new Observer(observed.Enqueue));

            var folder = Path.Combine(_folder, "Extensions", "check-title");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "CheckTitle.ext2.dll"), PluginLoaderTests.Compile("CheckTitle.ext2", PluginSource));
            using var loader = new SingleDomainPluginLoader();
            loader.LoadPlugin(folder, "*.ext2.dll", ClientExports(client, repository, Guid.NewGuid()));
            var handler = loader.ResolveMany<ICommandHandler>().Single();

            Assert.Equal("Project A", Encoding.UTF8.GetString(handler.Handle(project.Id.ToByteArray())));
            Assert.Contains(observed, o => o.SynchronizationState == SynchronizationState.AwaitingForSynchronization);
            var reader = await ConnectAsync();
            await reader.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), new SelfIdentity { Id = "reader" });
            DObject onServer = null;
            for (var i = 0; i < 300 && onServer?.Attributes["$Title"].StrValue != "Project A (checked)"; i++, await Task.Delay(100))
                onServer = (await reader.GetServerAsyncApi().GetObjectsAsync(new[] { project.Id })).Single();
            Assert.Equal("Project A (checked)", onServer.Attributes["$Title"].StrValue);
        }

        private sealed class Observer : IObserver<IDataObject>
        {
            private readonly Action<IDataObject> _next;
            public Observer(Action<IDataObject> next) => _next = next;
            public void OnNext(IDataObject value) => _next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        // 038 ExtensionsContainer.CreateExportsContainer over the client core: the services whose
        // client classes build in the library are the client's own; those the client makes from its
        // WPF parts (PluginObjectsRepository, the storage commands, dialogs, tabs, search context,
        // settings, reports, XPS, signers, parsers, the extensions' service provider) are offered as
        // bare stand-ins, as the loader offers every one and this plug-in uses none of them.
        private static ExportsContainer ClientExports(ClientCoreJobTests.Client client, ProjectionsRepository.ProjectionsRepository repository, Guid extensionId)
        {
            var fileStorage = client.Context.FileStorage;
            var exports = new ExportsContainer();
            exports.Register<ILicenseManager>(new PluginLicenseManager(client.Context.RemoteLicense));
            exports.RegisterAsNew<ITaskModifier>(() => new PluginTaskModifier());
            exports.RegisterAsNew<IObjectModifier>(() => new PluginObjectModifier(repository.NewModifier(), fileStorage, repository.AsBackend(), extensionId));
            exports.Register<IConnectionStateProvider>(new PluginConnectionStateProvider(client.Connection));
            exports.Register<IFileProvider>(new PluginFileProvider(fileStorage));
            exports.Register<SDK.ITransitionManager>(new PluginTransitionManager(new Common.TransitionManager(repository)));
            exports.RegisterAsNew<IMessageBuilder>(() => new PluginMessageBuilder(repository.AsBackend()));
            PluginLoaderTests.Offer<IPluginProjectionsRepository>(exports); PluginLoaderTests.Offer<IPilotStorageCommandController>(exports);
            PluginLoaderTests.Offer<IPilotDialogService>(exports); PluginLoaderTests.Offer<IElementBookAutoFillWorker>(exports);
            PluginLoaderTests.Offer<SDK.Reports.IReportParameterProvider>(exports); PluginLoaderTests.Offer<SDK.Reports.IReportStorage>(exports);
            PluginLoaderTests.Offer<IPersonalSettings>(exports); PluginLoaderTests.Offer<ISearchService>(exports); PluginLoaderTests.Offer<IClientInfo>(exports);
            PluginLoaderTests.Offer<IXpsRender>(exports); PluginLoaderTests.Offer<IFileSaver>(exports); PluginLoaderTests.Offer<IXpsMerger>(exports);
            PluginLoaderTests.Offer<IXpsViewer>(exports); PluginLoaderTests.Offer<IDocumentExplorer>(exports); PluginLoaderTests.Offer<IDigitalSigner>(exports);
            PluginLoaderTests.Offer<IXpsDigitalSigner>(exports); PluginLoaderTests.Offer<IAttributeFormatParser>(exports);
            PluginLoaderTests.Offer<SDK.Common.WorkingDaysCalendar.IWorkingCalendarService>(exports);
            PluginLoaderTests.Offer<SDK.Common.WorkingDaysCalendar.IWorkingCalendarManager>(exports);
            PluginLoaderTests.Offer<ITypeConfigurationParser>(exports); PluginLoaderTests.Offer<ITaskTemplateParser>(exports);
            PluginLoaderTests.Offer<ICommandInvoker>(exports); PluginLoaderTests.Offer<IPluginExtensionsServiceProvider>(exports);
            PluginLoaderTests.Offer<SDK.DocumentAnnotations.IDocumentMarkupsSerializer>(exports);
            return exports;
        }
    }

    /// <summary>
    /// 076's DataObjects, as the plug-in host hands the client's relations to plug-ins: the core's
    /// relation kinds reach the SDK's enum by name, and chat relations outside Attach/Forwarded
    /// are refused.
    /// </summary>
    public class DataObjectsMapTests
    {
        [Fact]
        public void Relations_map_by_name_and_unknown_chat_relations_throw()
        {
            var relation = Welletec.Pilot.PluginLoader.CrossDomainObjects.DataObjects.Create(new Welletec.Pilot.DataClasses.DRelation
            {
                Id = Guid.NewGuid(), TargetId = Guid.NewGuid(), Name = "r",
                Type = Welletec.Pilot.DataClasses.RelationType.TaskInitiatorAttachments
            });
            Assert.Equal(ObjectRelationType.TaskInitiatorAttachments, relation.Type);

            var chatRelation = Welletec.Pilot.PluginLoader.CrossDomainObjects.DataObjects.Convert(
                new Welletec.Pilot.DataClasses.DChatRelation { Type = Welletec.Pilot.DataClasses.ChatRelationType.Forwarded });
            Assert.Equal(Welletec.Pilot.DataClasses.ChatRelationType.Forwarded, chatRelation.Type);
            Assert.Throws<NotSupportedException>(() => Welletec.Pilot.PluginLoader.CrossDomainObjects.DataObjects.Convert(
                new Welletec.Pilot.DataClasses.DChatRelation { Type = Welletec.Pilot.DataClasses.ChatRelationType.Relation }));
        }
    }

    /// <summary>
    /// 076's PluginAttributeModifier as the object card (038 ObjectCardViewModel) hands it to a
    /// plug-in's card handler: the card listens to ValueChanged, and the handler sets a value.
    /// </summary>
    public class PluginAttributeModifierTests
    {
        [Fact]
        public async Task A_value_a_card_handler_sets_reaches_the_context_and_the_cards_listener()
        {
            var context = new SDK.ObjectCard.ObjectCardContext(Guid.NewGuid(), Array.Empty<IAttribute>(),
                new System.Collections.Generic.Dictionary<string, object> { ["$Title"] = "Draft" }, null, null, null, false);
            var modifier = new Welletec.Pilot.PluginLoader.ClientHost.ObjectCard.PluginAttributeModifier(context);
            var changed = new TaskCompletionSource<Welletec.Pilot.PluginLoader.ClientHost.ObjectCard.PluginAttributeChangeEventArgs>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            modifier.ValueChanged += (sender, e) => changed.TrySetResult(e);

            modifier.SetValue("$Title", "Final");

            Assert.Equal("Final", context.AttributesValues["$Title"]);
            var change = await changed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("$Title", change.Name);
            Assert.Equal("Final", change.Value);
        }
    }

    /// <summary>
    /// 039's PlgDataObject, the copy a task's data object takes (PlgTaskObject): the per-org-unit
    /// Access map comes across with the rest of the object.
    /// </summary>
    public class PlgDataObjectTests
    {
        [Fact]
        public void A_copied_data_object_keeps_the_access_of_each_org_unit()
        {
            var source = new Welletec.Pilot.PluginLoader.CrossDomainObjects.PluginDataObject
            {
                Attributes = new System.Collections.Generic.Dictionary<string, object>(), Children = Array.AsReadOnly(new Guid[0]),
                Relations = Array.AsReadOnly(new IRelation[0]), RelatedSourceFiles = Array.AsReadOnly(new Guid[0]),
                RelatedTaskInitiatorAttachments = Array.AsReadOnly(new Guid[0]), RelatedTaskExecutorAttachments = Array.AsReadOnly(new Guid[0]),
                RelatedTaskMessageAttachments = Array.AsReadOnly(new Guid[0]),
                TypesByChildren = new System.Collections.Generic.Dictionary<Guid, int>(), Files = Array.AsReadOnly(new IFile[0]),
                Access2 = Array.AsReadOnly(new IAccessRecord[0]), PreviousFileSnapshots = Array.AsReadOnly(new IFilesSnapshot[0]),
                Subscribers = Array.AsReadOnly(new int[0]),
                Access = new System.Collections.Generic.Dictionary<int, IAccess>
                {
                    [7] = new Welletec.Pilot.PluginLoader.CrossDomainObjects.PluginDataAccess { AccessLevel = AccessLevel.View }
                },
            };

            var copy = new SDK.DataObjectWrappers.PlgDataObject(source);

            Assert.Equal(AccessLevel.View, copy.Access[7].AccessLevel);
        }
    }

    /// <summary>
    /// 076's PluginXpsMerger as the client hands it to plug-ins (038 ExtensionsContainer): a save
    /// that fails is raised on the caller's synchronization context (the client's dispatcher)
    /// instead of staying in an unobserved task.
    /// </summary>
    public class PluginXpsMergerTests
    {
        [Fact]
        public void A_failed_save_is_raised_on_the_callers_synchronization_context()
        {
            var context = new RecordingContext();
            var listener = new Listener();
            var previous = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                new PluginXpsMerger(new FailingTab()).SaveMergedXps("merged.xps", listener);
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.IsType<IOException>(context.Raised);
            Assert.False(listener.Completed);
        }

        private sealed class FailingTab : Welletec.Pilot.ClientCore.IDocumentMergerTab
        {
            public Task SaveToAsync(string filepath) => Task.FromException(new IOException("The disk is full."));
        }

        private sealed class Listener : IXpsMergerSaveListener
        {
            public bool Completed;
            public void OnSaveCompleted(string filePath) => Completed = true;
        }

        private sealed class RecordingContext : System.Threading.SynchronizationContext
        {
            public Exception Raised;

            public override void Post(System.Threading.SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception ex) { Raised = ex; }
            }
        }
    }
}

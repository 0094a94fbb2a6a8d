using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Commands;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The client's plug-in job: an extension folder holding a *.ext2.dll is loaded through MEF by
    /// 039's SingleDomainPluginLoader (what 076's ExtensionHost creates) with the services of a 076
    /// ExportsContainer (what the client's ExtensionsContainer fills), and the plug-in's exports are
    /// called with the client's own SDK objects.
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

        [Fact]
        public void PluginInExtensionFolderIsLoadedAndCalledWithTheClientsObjects()
        {
            var folder = ExtensionFolder("greeting");
            File.WriteAllBytes(Path.Combine(folder, "Greeting.ext2.dll"), CompilePlugin("Greeting"));

            using var loader = new SingleDomainPluginLoader();
            loader.LoadPlugin(folder, "*.ext2.dll", ClientExports());

            // What ExtensionHost does once every service is registered.
            loader.Resolve<IEventAggregator>().Publish(new LoadedEventArgs());
            var handler = loader.ResolveMany<ICommandHandler>().Single();

            Assert.Equal(new Guid("5d1e8c8e-8f53-4c41-9b0e-6d1d3f2a4b11"), handler.CommandId);
            Assert.Equal("hello pilot, loaded 1, read-only", Encoding.UTF8.GetString(handler.Handle(Encoding.UTF8.GetBytes("pilot"))));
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

        // The client's exports container (038 ExtensionsContainer.CreateExportsContainer): the task
        // modifier and the event aggregator's wrapper are the client's own; the services this test
        // plug-in does not touch are registered as bare stand-ins, as the loader offers every one.
        private static ExportsContainer ClientExports()
        {
            var exports = new ExportsContainer();
            exports.RegisterAsNew<ITaskModifier>(() => new PluginTaskModifier());
            Offer<ILicenseManager>(exports); Offer<IPluginProjectionsRepository>(exports); Offer<IPilotStorageCommandController>(exports);
            Offer<IObjectModifier>(exports); Offer<IConnectionStateProvider>(exports); Offer<IFileProvider>(exports);
            Offer<IPilotDialogService>(exports); Offer<IElementBookAutoFillWorker>(exports); Offer<ITransitionManager>(exports);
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

        private static void Offer<T>(ExportsContainer exports) where T : class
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

        private static byte[] Compile(string name, string source, params MetadataReference[] extra)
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
}

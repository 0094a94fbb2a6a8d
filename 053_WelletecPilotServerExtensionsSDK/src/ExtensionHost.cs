/*
 * Loads the extension assemblies found in one folder with MEF and exposes what they export. The
 * constructor builds a container over a directory catalog, then composes one batch holding the
 * host itself, one instance of each importer class marked with ImportPartDefinitionTypeAttribute
 * in this assembly, and this assembly's Export-marked types, built by TypeResolver from the shared
 * exports container. Resolve later reads results from the importer whose interface matches the
 * requested type. GetExtensionInfo describes the extension file that was loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    class ExtensionHost: IDisposable
    {
        private readonly string _directory;
        private readonly string _searchPattern;
        private readonly CompositionContainer _container;
        private readonly List<object> _importers = new List<object>();
        public ExtensionHost(string directory, string searchPattern, IExportsContainer exportsContainer)
        {
            _directory = directory;
            _searchPattern = searchPattern;
            // The handler is hooked before the catalog is built so that dependencies of the
            // scanned assemblies can be found in this folder while MEF loads them.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            var aggregateCatalog = new AggregateCatalog();
            aggregateCatalog.Changing += OnCatalogChanging;

            aggregateCatalog.Catalogs.Add(new DirectoryCatalog(directory, searchPattern));
            _container = new CompositionContainer(aggregateCatalog);

            var batch = new CompositionBatch();
            batch.AddPart(this);
            // Each importer is created with its parameterless constructor and kept, because
            // Resolve queries these same instances after composition fills their imports.
            foreach (var typeWithImportsDefinition in TypeResolver.GetTypesWithAttribute(Assembly.GetExecutingAssembly(),
                typeof(ImportPartDefinitionTypeAttribute)))
            {
                var importer = Activator.CreateInstance(typeWithImportsDefinition);
                _importers.Add(importer);
                batch.AddPart(importer);
            }

            foreach (var exportType in TypeResolver.GetTypesWithAttribute(Assembly.GetExecutingAssembly(), typeof(ExportAttribute)))
            {
                // If a type's constructor needs an interface service that is not in the exports
                // container, TypeResolver throws, and this constructor aborts.
                var service = TypeResolver.Resolve(exportType, exportsContainer);
                if(service != null)
                    batch.AddPart(service);
            }
            _container.Compose(batch);
        }

        public IEnumerable<T> Resolve<T>()
            where T : class
        {
            // Only the first importer that implements IPartDefinitionImporterMany<T> is used. If
            // there is none, the caller gets an empty sequence rather than null.
            var importer = _importers.OfType<IPartDefinitionImporterMany<T>>().FirstOrDefault();
            return importer == null ? Enumerable.Empty<T>() : importer.GetImport();
        }

        public ServerExtensionInfo GetExtensionInfo()
        {
            // Only the first file matching the pattern is described. With no match the host
            // reports null, which ExtensionManager.ListExtensions filters out.
            var ourFile = Directory.GetFiles(_directory, _searchPattern).FirstOrDefault();
            if (String.IsNullOrEmpty(ourFile)) return null;
            var asss = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var ass in asss)
            {
                // Dynamic assemblies have no code base on disk, so they are skipped.
                if (ass.IsDynamic)
                    continue;
                var path = new Uri(ass.CodeBase).LocalPath;
                // Matching is by file name only, ignoring case, against assemblies already loaded
                // in the domain, so the info comes from the loaded copy's path.
                if (String.Equals(Path.GetFileName(path), Path.GetFileName(ourFile), StringComparison.InvariantCultureIgnoreCase))
                {
                    var fileInfo = FileVersionInfo.GetVersionInfo(path);
                    var info = new FileInfo(path);
                    return new ServerExtensionInfo(fileInfo.ProductName, fileInfo.FileVersion, info.LastWriteTimeUtc, path);
                }

            }
            return null;
        }

        public void Dispose()
        {
            _container.Dispose();
            _importers.Clear();
        }

        private void OnCatalogChanging(object sender, ComposablePartCatalogChangeEventArgs e)
        {
        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The requested display name is cut at its first comma, so "Foo, Culture=neutral"
            // becomes Foo.dll; version and culture are ignored.
            var name = args.Name.Split(new [] { ',' }).FirstOrDefault()+".dll" ;
            var fullName = Path.Combine(_directory, name);
            if (File.Exists(fullName))
                return Assembly.LoadFrom(fullName);

            // If the file is not in the folder itself, the x64 or x86 subfolder is tried, chosen
            // by the bitness of the process. Returning null leaves the load to other handlers or
            // the default probing.
            var folder = Environment.Is64BitProcess ? "x64" : "x86";
            fullName = Path.Combine(_directory, folder, name);
            if (File.Exists(fullName))
                return Assembly.LoadFrom(fullName);

            return null;
        }
    }
}

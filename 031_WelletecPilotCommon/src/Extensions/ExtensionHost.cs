/*
 * Loads extension assemblies from one directory through MEF and hands out what they import. The
 * constructor points assembly resolution at that directory and builds a directory catalog. It then
 * composes one batch holding the host, an instance of each importer type and the resolved exports
 * of this assembly. Later, Resolve reads parts back from those importer instances, and
 * GetExtensionInfo describes the loaded extension file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Extensions
{
    internal class ExtensionHost : IDisposable
    {
        private readonly string _directory;
        private readonly string _searchPattern;
        private readonly CompositionContainer _container;
        /// <summary>
        /// Importer instances made in the constructor, kept so Resolve can read what composition
        /// injected into them.
        /// </summary>
        private readonly List<object> _importers = new List<object>();

        public ExtensionHost(string directory, string searchPattern, IExportsContainer exportsContainer, Assembly importersSource)
        {
            _directory = directory;
            _searchPattern = searchPattern;
            // Subscribed before the directory catalog loads, so assemblies the extensions
            // reference can be found in this directory.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            var catalog = new AggregateCatalog();
            catalog.Changing += OnCatalogChanging;
            catalog.Catalogs.Add(new DirectoryCatalog(directory, searchPattern));

            _container = new CompositionContainer(catalog);
            var batch = new CompositionBatch();
            AttributedModelServices.AddPart(batch, this);

            var assembly = importersSource ?? Assembly.GetExecutingAssembly();
            var importers = TypeResolver.GetTypesWithAttribute(assembly, typeof(ImportPartDefinitionTypeAttribute));
            foreach (var type in importers)
            {
                // Each importer type is created through its parameterless constructor and added to
                // the batch, so composition fills its imports from the catalog.
                var instance = Activator.CreateInstance(type);
                _importers.Add(instance);
                AttributedModelServices.AddPart(batch, instance);
            }

            var executeAssembly = Assembly.GetExecutingAssembly();
            var exports = TypeResolver.GetTypesWithAttribute(executeAssembly, typeof(ExportAttribute));
            foreach (var type in exports)
            {
                // Exports are built through the shared exports container, and a type that resolves
                // to null is left out of the batch.
                var instance = TypeResolver.Resolve(type, exportsContainer);
                if (instance != null)
                    AttributedModelServices.AddPart(batch, instance);
            }

            _container.Compose(batch);
        }

        public void Dispose()
        {
            _container.Dispose();
            _importers.Clear();
        }

        public IEnumerable<T> Resolve<T>() where T : class
        {
            // Only the first importer for T is asked. With no such importer, or a null import, the
            // result is an empty sequence.
            return _importers.OfType<IPartDefinitionImporterMany<T>>().FirstOrDefault()?.GetImport() ?? Enumerable.Empty<T>();
        }

        public ServerExtensionInfo GetExtensionInfo()
        {
            var fileName = GetExtensionFileName();
            if (string.IsNullOrEmpty(fileName))
                return null;

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                var codeBase = new Uri(assembly.CodeBase).LocalPath;
                // The match is by file name only, ignoring case, against each non-dynamic loaded
                // assembly, and the first match supplies the product name, file version, write
                // time and path.
                if (string.Equals(Path.GetFileName(codeBase), fileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(codeBase);
                    var fileInfo = new FileInfo(codeBase);
                    return new ServerExtensionInfo(versionInfo.ProductName, versionInfo.FileVersion, fileInfo.LastWriteTimeUtc, codeBase);
                }
            }

            return null;
        }

        private string GetExtensionFileName()
        {
            string extensionPath = null;
            try
            {
                // Takes the first file matching the pattern. If the directory can't be read, the
                // exception is swallowed and null comes back.
                var fileInfo = Directory.GetFiles(_directory, _searchPattern).FirstOrDefault();
                extensionPath = Path.GetFileName(fileInfo);
            }
            catch {}

            return extensionPath;
        }

        private void OnCatalogChanging(object sender, ComposablePartCatalogChangeEventArgs e)
        {
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var dllName = args.Name.Split(',').FirstOrDefault() + ".dll";
            var dllPath = System.IO.Path.Combine(_directory, dllName);
            if (System.IO.File.Exists(dllPath))
                return Assembly.LoadFrom(dllPath);

            // поискать сборку в папке архитектуры, например x64
            var arch = Environment.Is64BitProcess ? "x64" : "x86";
            // Looks in an x64 or x86 subfolder, chosen by the bitness of the process.
            dllPath = System.IO.Path.Combine(_directory, arch, dllName);
            return System.IO.File.Exists(dllPath) ? Assembly.LoadFrom(dllPath) : null;
        }
    }
}

/*
 * Hosts MEF composition for plugins. LoadPlugin builds a container over the plugin folder and, in
 * one batch, adds the loader itself, a fresh instance of every [ImportPartDefinitionType] importer
 * and every [Export] wrapper that TypeResolver can build from IExportsContainer. Composing then
 * fills the importer fields with plugin exports and offers the wrappers to plugin imports.
 * Resolve, ResolveMany and ResolvePluginImplementedTypes read the results, so LoadPlugin must run
 * first.
 */
namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Reflection;
    using System.Security.Permissions;

    public class PluginLoaderBase : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Set by LoadPlugin; SingleDomainPluginLoader reads it when resolving assemblies.
        /// </summary>
        protected string _directory;

        private CompositionContainer _container;

        private readonly List<object> _importers = new List<object>();

        public void LoadPlugin(string directory, string searchPattern, IExportsContainer exportsContainer)
        {
            _directory = directory;
            var aggregateCatalog = new AggregateCatalog();
            aggregateCatalog.Changing += CatalogOnChanging;
            aggregateCatalog.Catalogs.Add(new DirectoryCatalog(directory, searchPattern));

            _container = new CompositionContainer(aggregateCatalog);
            var batch = new CompositionBatch();
            batch.AddPart(this);

            foreach (var importerType in TypeResolver.GetTypesWithAttribute(
                         Assembly.GetExecutingAssembly(), typeof(ImportPartDefinitionTypeAttribute)))
            {
                var importer = Activator.CreateInstance(importerType);
                // Kept so that Resolve can find it later; entries stay until Dispose, so a
                // repeated LoadPlugin leaves the earlier importers ahead of the new ones.
                _importers.Add(importer);
                batch.AddPart(importer);
            }

            foreach (var type in TypeResolver.GetTypesWithAttribute(
                         Assembly.GetExecutingAssembly(), typeof(ExportAttribute)))
            {
                var exportObject = TypeResolver.Resolve(type, exportsContainer);
                // A null result is skipped; types that cannot be built throw from TypeResolver
                // instead.
                if (exportObject != null)
                {
                    batch.AddPart(exportObject);
                }
            }

            _container.Compose(batch);
        }

        public T Resolve<T>() where T : class
        {
            // The first importer for T wins; the result is null when there is none or when the
            // plugins exported nothing for T.
            var importer = _importers.OfType<IPartDefinitionImporter<T>>().FirstOrDefault();
            return importer?.GetImport();
        }

        public IEnumerable<T> ResolveMany<T>() where T : class
        {
            var importer = _importers.OfType<IPartDefinitionImporterMany<T>>().FirstOrDefault();
            return importer == null ? Enumerable.Empty<T>() : importer.GetImport();
        }

        public IEnumerable<T> ResolvePluginImplementedTypes<T>()
        {
            // Queries the container directly, not the importers, so any export of T in the plugin
            // folder counts; _container is null before LoadPlugin.
            return _container.GetExportedValues<T>();
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public virtual void Dispose()
        {
            _container?.Dispose();
            _importers.Clear();
        }

        private void CatalogOnChanging(object sender, ComposablePartCatalogChangeEventArgs e)
        {
        }
    }
}

/*
 * Base class for hosting server extensions: Init builds a MEF container from the catalog and
 * composes it in one batch. The batch holds the host, a fresh instance of every importer class
 * marked ImportPartDefinitionType, and the exported types that can be resolved. Resolve<T> then
 * returns what the matching importer collected. Init must run before Resolve returns anything, and
 * Dispose releases the container, importers and catalog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Extensions
{
    public abstract class ServerExtensionHostBase : IDisposable
    {
        private CompositionContainer _container;
        private readonly ComposablePartCatalog _catalog;
        public abstract ServerExtensionInfo GetExtensionInfo();
        private readonly List<object> _importers = new List<object>();

        protected ServerExtensionHostBase(ComposablePartCatalog catalog)
        {
            _catalog = catalog;
        }

        public void Init(IExportsContainer exportsContainer)
        {
            _container = new CompositionContainer(_catalog);

            var batch = new CompositionBatch();
            // The host itself is added as a part so that its own MEF imports are satisfied too.
            AttributedModelServices.AddPart(batch, this);

            // Importer classes are discovered only in the executing assembly, and each gets one
            // instance for this host.
            var importerTypes = TypeResolver.GetTypesWithAttribute(Assembly.GetExecutingAssembly(), typeof(ImportPartDefinitionTypeAttribute));
            foreach (var type in importerTypes)
            {
                var importer = Activator.CreateInstance(type);
                _importers.Add(importer);
                AttributedModelServices.AddPart(batch, importer);
            }

            var parts = TypeResolver.GetTypesWithAttribute(Assembly.GetExecutingAssembly(), typeof(ExportAttribute));
            foreach (var part in parts)
            {
                // Exported types are built with dependencies from exportsContainer, and types that
                // resolve to null are left out of composition.
                var instance = Welletec.Pilot.Common.Extensions.TypeResolver.Resolve(part, exportsContainer);
                if (instance != null)
                    AttributedModelServices.AddPart(batch, instance);
            }
            // A single Compose fills every importer, after which each importer's
            // OnImportsSatisfied turns its collection into a list.
            _container.Compose(batch);
        }

        public IEnumerable<T> Resolve<T>() where T : class
        {
            // The first importer implementing the interface for T wins. Before Init, or when none
            // exists, the result is an empty sequence.
            var imports = _importers.OfType<IPartDefinitionImporterMany<T>>().FirstOrDefault();
            if (imports == null)
                return Enumerable.Empty<T>();
            return imports.GetImport();
        }

        public void Dispose()
        {
            // The container is disposed before the catalog it was built from.
            _container?.Dispose();
            _importers.Clear();
            _catalog?.Dispose();
        }
    }
}

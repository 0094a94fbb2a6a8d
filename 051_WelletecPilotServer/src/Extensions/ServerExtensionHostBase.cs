/*
 * Base class for extension hosts. Init builds a MEF container over the supplied catalog and
 * composes one batch that holds the host itself, a new instance of each ImportPartDefinitionType
 * type in this assembly, and the Export-marked types that the exports container resolves. Resolve
 * then picks the importer for a requested type and returns what it collected. Dispose releases the
 * container and the catalog and forgets the importers.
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

namespace Welletec.Pilot.Server.Extensions;

public abstract class ServerExtensionHostBase : IDisposable
{
    private readonly List<object> _importers = new List<object>();
    private CompositionContainer _container;
    private readonly ComposablePartCatalog _catalog;

    public abstract ServerExtensionInfo GetExtensionInfo();

    protected ServerExtensionHostBase(ComposablePartCatalog catalog)
    {
        _catalog = catalog;
    }

    public void Init(IExportsContainer exportsContainer)
    {
        _container = new CompositionContainer(_catalog, Array.Empty<ExportProvider>());
        var batch = new CompositionBatch();
        AttributedModelServices.AddPart(batch, this);
        var definitionTypes = TypeResolver.GetTypesWithAttribute(Assembly.GetExecutingAssembly(),
            typeof (ImportPartDefinitionTypeAttribute));
        foreach (var definitionType in definitionTypes)
        {
            var instance = Activator.CreateInstance(definitionType);
            // Importers are kept so that Resolve can search them once composition has filled their
            // ImportMany fields.
            _importers.Add(instance);
            AttributedModelServices.AddPart(batch, instance);
        }
        var exportTypes = TypeResolver.GetTypesWithAttribute(Assembly.GetExecutingAssembly(), typeof(ExportAttribute));
        foreach (var exportType in exportTypes)
        {
            var instance = TypeResolver.Resolve(exportType, exportsContainer);
            // Exported types that TypeResolver cannot resolve are left out of the batch.
            if (instance != null)
                AttributedModelServices.AddPart(batch, instance);
        }
        _container.Compose(batch);
    }

    public IEnumerable<T> Resolve<T>() where T:class
    {
        var importer = _importers.OfType<IPartDefinitionImporterMany<T>>().FirstOrDefault();
        // Only the first importer implementing IPartDefinitionImporterMany<T> is used. With none,
        // including before Init, an empty sequence is returned.
        return importer != null ? importer.GetImport() : Enumerable.Empty<T>();
    }


    public void Dispose()
    {
        _container?.Dispose();
        _importers.Clear();
        _catalog?.Dispose();
    }
}

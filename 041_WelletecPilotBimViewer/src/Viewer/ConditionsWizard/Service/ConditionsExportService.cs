using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service
{
    /// <summary>
    /// The conditions wizard's export and import: the checked objects become a package through
    /// ExportConditionsService, and a package is merged under a model through
    /// ImportConditionsService, whose changes go through the given journals modifier. The object
    /// types are the modifier's; the export half is made at the first export, so a repository
    /// without the checker's types fails there and not where the service is made.
    /// </summary>
    public class ConditionsExportService : IConditionsExportService
    {
        private readonly IBimJournalsModifier _bimModifier;
        private readonly ImportConditionsService _importService;
        private ExportConditionsService _exportService;

        public ConditionsExportService(IObjectsRepository repository, IBimJournalsModifier bimModifier, IDialogService dialogService)
        {
            _bimModifier = bimModifier;
            _importService = new ImportConditionsService(repository, bimModifier, dialogService);
        }

        public Task ImportModelAsync(ExportConditionsModel model, Guid dataObject)
        {
            return _importService.ImportModelAsync(model, dataObject);
        }

        public ExportConditionsModel ExportModel(List<IDataObject> dataObjects, Guid bimModelChecksRootItem, Guid searchSetRootItem, Guid collisionsRootItem)
        {
            if (_exportService == null)
                _exportService = new ExportConditionsService(_bimModifier.TypeProvider);
            return _exportService.ExportModel(dataObjects, bimModelChecksRootItem, searchSetRootItem, collisionsRootItem);
        }
    }
}

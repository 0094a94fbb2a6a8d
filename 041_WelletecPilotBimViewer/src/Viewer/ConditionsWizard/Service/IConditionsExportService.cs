/*
 * Export builds an ExportConditionsModel from data objects and three root ids, for model checks,
 * search sets and collisions. Import takes such a model plus a Guid and runs asynchronously.
 */
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service
{
    public interface IConditionsExportService
    {
        Task ImportModelAsync(ExportConditionsModel model, Guid dataObject);

        ExportConditionsModel ExportModel(List<IDataObject> dataObjects, Guid bimModelChecksRootItem, Guid searchSetRootItem, Guid collisionsRootItem);
    }
}

/*
 * Exporter factory whose Create builds a new ProjectExporter from the services it is handed; the
 * creator keeps no state, and each call returns a fresh exporter.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;

#region Pilot usings
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common;
#endregion

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportFactory
{
    internal class ProjectExportCreator : ExporterCreator
    {
        public override IProjectExporter Create(IMultiSelectManager multiSelectManager, IContext context, IConnectionListener connectionListener, IHtmlCreator htmlCreator, IDialogService dialogService, IExceptionListener exceptionListener, INodeSortingService nodeSortingService)
        {
            // The services are passed through in the order received; nothing is checked or cached
            // here.
            return new ProjectExporter(multiSelectManager, context, connectionListener, htmlCreator, dialogService, exceptionListener, nodeSortingService);
        }
    }
}

/*
 * Builds the exporter used to save a project in the GOST package format. The abstract creator
 * declares one Create method that receives the dialog's services. The subclass shown gets the
 * repository from the context and creates a file system and a process starter. It wraps the
 * repository, connection, dialog, sorting and selection services in a TreeExporter. It then passes
 * that tree exporter and the same file system on to ProjectExporterGost.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.ServiceModel;
using System.Windows;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportModes;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportFactory
{
    internal abstract class ExporterCreator
    {
        /// <summary>
        /// Takes every service an exporter may need, so a caller can pick a creator without knowing
        /// what it builds.
        /// </summary>
        public abstract IProjectExporter Create(IMultiSelectManager multiSelectManager,
            IContextWrapper context,
            IConnectionListener connectionListener,
            IHtmlCreator htmlCreator,
            IDialogService dialogService,
            IExceptionListener exceptionListener,
            INodeSortingService nodeSortingService);
    }

    internal class ProjectExportGostCreator : ExporterCreator
    {
        /// <summary>
        /// Builds a new pair of objects on each call; the creator keeps no state between calls.
        /// </summary>
        public override IProjectExporter Create(IMultiSelectManager multiSelectManager, IContextWrapper context, IConnectionListener connectionListener, IHtmlCreator htmlCreator, IDialogService dialogService, IExceptionListener exceptionListener, INodeSortingService nodeSortingService)
        {
            var repository = context.GetRepository();
            // This one FileSystemImpl instance goes to both the tree exporter and the outer
            // exporter, so both work through the same file system object.
            var fileservice = new FileSystemImpl();
            var processStarter = new ProcessStarter();

            var exporter = new TreeExporter(repository,
                connectionListener,
                dialogService,
                nodeSortingService,
                fileservice,
                multiSelectManager);

            // The process starter and the exception listener are given only to the outer exporter,
            // not to the tree exporter.
            return new ProjectExporterGost(exporter,
                multiSelectManager,
               context,
               htmlCreator,
               dialogService,
               fileservice,
               processStarter,
               exceptionListener,
               connectionListener);
        }
    }
}

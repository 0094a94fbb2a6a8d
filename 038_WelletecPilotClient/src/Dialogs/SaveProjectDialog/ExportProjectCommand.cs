using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// The save command of the project export dialog: it confirms the dialog (the given action,
    /// allowed while the settings are valid), and ExportProject then runs the export with the
    /// dialog's settings, reporting to the progress listener, which closes when the exporter
    /// reports the export finished.
    /// </summary>
    internal class ExportProjectCommand : DelegateCommand
    {
        private readonly IExportInfo _exportInfo;
        private readonly IProgressListener _progressListener;
        private readonly Func<int> _totalExportingObjects;

        public ExportProjectCommand(Action executeMethod, Func<bool> canExecuteMethod, IExportInfo exportInfo,
            IProgressListener progressListener, Func<int> totalExportingObjects)
            : base(executeMethod, canExecuteMethod)
        {
            _exportInfo = exportInfo;
            _progressListener = progressListener;
            _totalExportingObjects = totalExportingObjects;
        }

        /// <summary>
        /// Runs without waiting; the exporter reports its own failures and a cancellation to the
        /// listener.
        /// </summary>
        public void ExportProject(IProjectExporter projectExporter, IEnumerable<IVersionableObjectNodeViewModel> selectedNodes, IVersionableObjectNodeViewModel rootProject)
        {
            projectExporter.ExportFinished += (s, e) => _progressListener.CloseView(true);
            _ = projectExporter.SaveProject(_exportInfo, selectedNodes, rootProject, _progressListener, _totalExportingObjects(), new CancellationTokenSource());
        }
    }
}

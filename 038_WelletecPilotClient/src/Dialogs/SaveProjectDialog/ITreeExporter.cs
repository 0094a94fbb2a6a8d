/*
 * Builds the export tree under a root export object from a list of child ids and saves it,
 * returning a Task. It uses the export mode, export info, a progress listener and a cancellation
 * token source.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    internal interface ITreeExporter
    {
        Task BuildAndSaveTree(ExportObjectGost root, IList<System.Guid> children, IExportMode mode,
            IProgressListener progressListener, IExportInfo exportInfo, CancellationTokenSource cancellationTokenSource);
    }
}

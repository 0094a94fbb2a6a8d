/*
 * Serializes an export package under a cancellation token source. The progress listener is
 * supplied separately through SetListener.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using System.Threading;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    internal interface IExportObjectSerializer
    {
        void Serialize(Package package, CancellationTokenSource cancellationTokenSource);
        void SetListener(IProgressListener progressListener);
    }
}

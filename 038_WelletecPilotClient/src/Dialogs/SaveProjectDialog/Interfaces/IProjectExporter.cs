/*
 * Exports selected nodes under a root project using export info, a progress listener, an expected
 * total of exported objects and a cancellation token source, returning a Task. ExportFinished
 * signals completion. Ignored types and a ChildrenCalculator are set through separate calls.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces
{
    internal interface IProjectExporter
    {
        Task SaveProject(IExportInfo exportInfo, IEnumerable<IVersionableObjectNodeViewModel> selectedNodes,
            IVersionableObjectNodeViewModel rootProject, IProgressListener progressListener, int totalExportingObjects, CancellationTokenSource tokenSource);

        void SetIgnoredTypes(IEnumerable<INType> typesToIgnore);
        event System.EventHandler ExportFinished;

        void SetChildrenCalculator(ChildrenCalculator childrenCalculator);
    }
}

/*
 * Task viewer variant for the task explorer that turns off the task detail view model and stores
 * its settings under the fixed id "TasksExplorer". Otherwise it behaves as NextTaskViewerViewModel
 * with the same constructor dependencies.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Tasks.TasksExplorer
{
    internal class TaskExplorerViewerViewModel : NextTaskViewerViewModel
    {
        public TaskExplorerViewerViewModel(IViewModelContext viewModelContext, IDocumentSigner documentSigner, ITitleChangeProvider titleChangeProvider, ITaskNodeFactory nodeFactory)
            : base(viewModelContext, documentSigner, titleChangeProvider, nodeFactory)
        {           
        }

        public override bool IsTaskDetailViewModelAvailable => false;

        public override string SerializationId { get => "TasksExplorer"; }
    }
}

/*
 * Task viewer set up for the task selection dialog: it turns off the task detail view, reports
 * "TasksExplorer" as its serialization id and passes 300 to the base constructor.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.TasksNext.TasksExplorer
{
	class TaskExplorerViewerViewModel : NextTaskViewerViewModel
	{
		public TaskExplorerViewerViewModel(IViewModelContext viewModelContext, IDocumentSigner documentSigner, ITitleChangeProvider titleChangeProvider, ITaskNodeFactory nodeFactory)
			: base(viewModelContext, documentSigner, titleChangeProvider, nodeFactory, 300)
		{ }

		public override bool IsTaskDetailViewModelAvailable => false;
		public override string SerializationId => "TasksExplorer";
	}
}

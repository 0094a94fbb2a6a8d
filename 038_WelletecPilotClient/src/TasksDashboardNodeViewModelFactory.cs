/*
 * Supplies the node type used on the tasks dashboard. The factory overrides object-node creation
 * so that every object becomes a TaskDashboardNodeViewModel. That node adds a StatusIcon built
 * from the task's user state and the repository's metadata version. GetNavigationTarget builds a
 * target that opens an object id on the tasks tab.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore.ObjectCard.UserState;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    class TaskDashboardNodeViewModel : ObjectNodeViewModel
    {
        public TaskDashboardNodeViewModel(IObject storageItem, IViewModelContext viewModelContext, 
            INodeViewModelFactory nodeFactory, 
            INodeViewModelBehaviorFactory behaviorFactory, 
            ObjectsViewProperties viewProperties, 
            NodeViewModel realNode = null) 
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, realNode)
        {
        }

        public TaskDashboardNodeViewModel(ObjectNodeViewModel node, NodeViewModel realNode = null) : base(node, realNode)
        {
        }

        public ImageSource StatusIcon
        {
            get
            {
                // The icon is recomputed on each read from the current repository state, not
                // cached, so it follows changes to the task's user state.
                var taskUserState = StorageItem.GetTaskUserState(_repository);
                return UserStateIconConverter.Convert(taskUserState, _repository.GetMetadataVersion());
            }
            // Assignments are discarded, so the icon always comes from the repository.
            set { }
        }
    }

    class TasksDashboardNodeViewModelFactory : NodeViewModelFactory
    {
        public TasksDashboardNodeViewModelFactory()
        {
        }

        protected override NodeViewModel CreateObjectNodeViewModel(IObject obj, IViewModelContext viewModelContext, 
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties)
        {
            // realNode is left at its default of null for nodes that this factory creates.
            return new TaskDashboardNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
        }

        public NavigationTarget GetNavigationTarget(Guid objectId)
        {
            // The tasks-tab type is set after construction, so only the id goes through the
            // constructor.
            return new NavigationTarget(objectId) {Type = NavTargetType.TasksTab};
        }
    }
}

/*
 * Recycle-bin view model for the top node of the tree: it hands every constructor dependency
 * unchanged to Controls.RecycleBinViewModel and changes only IsRoot.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class RootRecycleBinNodeViewModel : Controls.RecycleBinViewModel
    {
        public RootRecycleBinNodeViewModel(
        IViewModelContext viewModelContext, 
        INodeViewModelFactory nodeFactory,
        INodeViewModelBehaviorFactory behaviorFactory,
        ObjectsViewProperties viewProperties, 
        INodeSortingService nodeSortingStateService)
        : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties, nodeSortingStateService)
        {
        }

        /// <summary>
        /// Fixed at true for every instance, so code that checks IsRoot treats this node as the
        /// root.
        /// </summary>
        public override bool IsRoot
        {
            get { return true; }
        }
    }
}

/*
 * Object node that serves as a tree root: it always reports IsRoot as true, which ends the upward
 * walk in IsSupportsNavigateByString, and it keeps the optional navigation provider it is given.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    public class RootNodeViewModel: ObjectNodeViewModel
    {
        #region --Constructors--

        public RootNodeViewModel(IObject storageItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties, IObjectsViewNavigationProvider navigationProvider = null)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null)
        {
            _navigationProvider = navigationProvider;
        }
        #endregion

        public override bool IsRoot
        {
            get { return true; }
        }
    }
}

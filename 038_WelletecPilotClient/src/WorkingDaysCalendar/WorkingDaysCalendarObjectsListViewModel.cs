using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.WorkingDaysCalendar
{
    /// <summary>
    /// Object list of the working days calendar tab, rooted at the calendars' root object instead
    /// of the root passed in.
    /// </summary>
    internal class WorkingDaysCalendarObjectsListViewModel : ObjectsListViewModel
    {
        public WorkingDaysCalendarObjectsListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(viewModelContext, viewProperties, nodeFactory)
        {
        }

        protected override NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            return new RootNodeViewModel(context.GetRepository().GetObject(DObject.WorkingDaysCalendarRootId), _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties, null);
        }
    }
}

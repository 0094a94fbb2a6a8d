/*
 * List view model for the task template explorer: it shows the task template root, opens the
 * template-specific context menu and supplies no toolbar filler.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.TemplatesManagement
{
    public class TaskTemplatesObjectsListViewModel : ObjectsListViewModel
    {
        public TaskTemplatesObjectsListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory) : base(viewModelContext, viewProperties, nodeFactory)
        {
        }
        protected override IObjectListToolbarFiller ToolbarFiller
        {
            get
            {
                // Returning null gives this list no toolbar filler.
                return null;
            }
        }

        protected override NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            // The root argument is ignored; the node always wraps the repository object with the
            // task template root id, whatever root the base class offers.
            return new RootNodeViewModel(context.GetRepository().GetObject(DataClasses.DObject.TaskTemplateRootId), _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties);
        }

        protected override ObjectsContextMenuBase GetContextMenu()
        {
            return new TaskTemplatesExplorerContextMenu(this, _extentions, _context);
        }
    }
}

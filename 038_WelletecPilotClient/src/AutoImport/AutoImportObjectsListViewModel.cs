/*
 * List view model for the auto-import window. It differs from the base list only by supplying
 * AutoImportContextMenu as its context menu and by having no toolbar filler.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;

namespace Welletec.Pilot.Client.AutoImport
{
    class AutoImportObjectsListViewModel : ObjectsListViewModel
    {
        public AutoImportObjectsListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(viewModelContext, viewProperties, nodeFactory)
        {
        }        

        protected override ObjectsContextMenuBase GetContextMenu()
        {
            // The view model passes itself as the menu model, along with the extensions observer
            // and context it inherits from the base class.
            return new AutoImportContextMenu(this, _extentions, _context);
        }

        /// <summary>
        /// Null means this list gets no toolbar filler.
        /// </summary>
        protected override IObjectListToolbarFiller ToolbarFiller => null;
    }
}

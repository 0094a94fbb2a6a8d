/*
 * Shows objects in the explorer dialog as a list with no toolbar filler, no document preview and
 * no file opening, and gives the list its own context menu.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.ObjectsExplorer
{   
    public class ObjectsExplorerListViewModel : ObjectsListViewModel
    {
        public ObjectsExplorerListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory, IApplicationSettingsProvider settingsProvider)
            : base(viewModelContext, viewProperties, nodeFactory)
        { }
        protected override IObjectListToolbarFiller ToolbarFiller => null;

        /// <summary>
        /// Builds the explorer-specific context menu from this list and the inherited extension and
        /// context fields.
        /// </summary>
        protected override ObjectsContextMenuBase GetContextMenu()
        {
            return new ObjectsExplorerContextMenu(this, _extentions, _context);
        }


        public override bool CanShowDocumentPreview => false;


        /// <summary>
        /// Returning false stops the list from opening files, as this dialog only browses objects.
        /// </summary>
        protected override bool CanOpenFile() => false;
    }
}

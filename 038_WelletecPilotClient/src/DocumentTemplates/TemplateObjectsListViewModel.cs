/*
 * Object list for the templates manager: it has no toolbar, always roots the tree at the document
 * template root object, and uses the templates context menu.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    internal class TemplateObjectsListViewModel : ObjectsListViewModel
    {
        public TemplateObjectsListViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(viewModelContext, viewProperties, nodeFactory)
        {
        }

        protected override IObjectListToolbarFiller ToolbarFiller => null;

        /// <summary>
        /// The root argument is ignored. The root is looked up by DocumentTemplateRootId in the
        /// context's repository, so the list shows that subtree whatever root the base class
        /// passes.
        /// </summary>
        protected override NodeViewModel CreateRootNode(IObject root, IContext context)
        {
            return new RootNodeViewModel(context.GetRepository().GetObject(DObject.DocumentTemplateRootId), _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties);
        }

        protected override ObjectsContextMenuBase GetContextMenu() => new TemplatesManagerContextMenu(this, _extentions, _context);
    }
}

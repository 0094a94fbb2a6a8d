/*
 * Shows or hides a "create coordination model" entry under the create item, in both the Documents
 * Explorer context menu and its toolbar, and starts model creation when it is clicked. One check
 * decides both cases: the entry stays only when a single project with no coordination-model child
 * is selected. The context menu decides when it is built. The toolbar stores the context from its
 * Build and decides later, when the create button's submenu opens, so the toolbar Build must run
 * before OnSubmenuRequested.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.Toolbar;

namespace Welletec.Pilot.BimViewer
{
    [Export(typeof(IMenu<ObjectsViewContext>))]
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    public class DocumentsExplorerToolbarAndContextMenuExtension : ToolbarItemSubmenuHandler, IMenu<ObjectsViewContext>, IToolbar<ObjectsViewContext>
    {
        private static string CreateMenuItemName => "miCreate";
        /// <summary>
        /// The create item's name followed by whatever GetXamlName returns for the type name; it
        /// matches only a child of the create item named this way.
        /// </summary>
        private static string CreateCoordinationModelMenuItemName => CreateMenuItemName + "bim_coordinationModel".GetXamlName();
        
        /// <summary>
        /// The context from the latest toolbar Build, kept because OnSubmenuRequested receives only
        /// a builder.
        /// </summary>
        private ObjectsViewContext _toolbarLastContext;

        [ImportingConstructor]
        public DocumentsExplorerToolbarAndContextMenuExtension()
        {
        }

        public void Build(IMenuBuilder builder, ObjectsViewContext context)	// this method is for the context menu in Documents Explorer
        {
            // Without the create item, or its coordination-model child, there is nothing to
            // replace or remove.
            if (!builder.ItemNames.Contains(CreateMenuItemName))
                return;

            var createMenuBuilder = builder.GetItem(CreateMenuItemName);
            if (!createMenuBuilder.ItemNames.Contains(CreateCoordinationModelMenuItemName))
                return;

            if (OverrideCreateCoordinationModelMenuItem(context))
                createMenuBuilder.ReplaceItem(CreateCoordinationModelMenuItemName);
            else
                createMenuBuilder.RemoveItem(CreateCoordinationModelMenuItemName);
        }

        /// <summary>
        /// True only when exactly one object is selected, it is a project, and none of its children
        /// has a type named bim_coordinationModel; two selected objects, or a project that already
        /// holds such a child, give false and hide the entry.
        /// </summary>
        private bool OverrideCreateCoordinationModelMenuItem(ObjectsViewContext context)
        {
            var selectedObjects = context.SelectedObjects.ToArray();
            if (selectedObjects.Length != 1)
                return false;

            var selectedObject = selectedObjects[0];
            if (!selectedObject.Type.IsProject)
                return false;

            // Collects every type id with that name, so a child of any of those types counts.
            var coordinationModelTypeIds = ViewerExtension.Instance.Repository.GetTypes()
                .Where(x => x.Name == "bim_coordinationModel").Select(t => t.Id).ToHashSet();

            return selectedObject.TypesByChildren.Values.Count(c => coordinationModelTypeIds.Contains(c)) == 0;
        }

        public void OnMenuItemClick(string name, ObjectsViewContext context) // this method is for the context menu in Documents Explorer
        {
            if (name == CreateCoordinationModelMenuItemName)
                CreateCoordinationModelMenuClick(context);
        }

        private static void CreateCoordinationModelMenuClick(ObjectsViewContext context)  // this method is for both the context menu in Documents Explorer and the toolbar
        {
            // Uses only the first selected object; an empty selection does nothing.
            var projectObject = context.SelectedObjects.FirstOrDefault();
            if (projectObject != null)
                ViewerExtension.Instance.CoordinationModelCreator.CreateCoordinationModelIfNotExists(projectObject.Id);
        }


        public void Build(IToolbarBuilder builder, ObjectsViewContext context)  // this method is for the toolbar
        {
            if (!builder.ItemNames.Contains(CreateMenuItemName))
                return;

            _toolbarLastContext = context;

            builder.HandleMenuButtonItemSubmenu(CreateMenuItemName, this);
        }

        public override void OnSubmenuRequested(IToolbarBuilder builder)
        {
            if (!builder.ItemNames.Contains(CreateCoordinationModelMenuItemName))
                return;

            // A null stored context means no toolbar Build has run yet, and the entry is removed.
            if (_toolbarLastContext != null && OverrideCreateCoordinationModelMenuItem(_toolbarLastContext))
                builder.ReplaceButtonItem(CreateCoordinationModelMenuItemName);
            else
                builder.RemoveItem(CreateCoordinationModelMenuItemName);
        }

        public void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            if (name == CreateCoordinationModelMenuItemName)
                CreateCoordinationModelMenuClick(context);
        }
    }
}

/*
 * Extends the menu building context with a context menu model, so object menu building gets that
 * model alongside the builder and context wrapper it passes to the base.
 */
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    public class ObjectsMenuBuildingContext : MenuBuildingContext
    {
        protected readonly IContextMenuModel _viewModel;
        public IContextMenuModel Model { get { return _viewModel; } }

        public ObjectsMenuBuildingContext(IContextMenuModel viewModel, VisualElements.Tools.IContextMenuBuilder builder, ProjectionsRepository.IContextWrapper context)
            : base(builder, context)
        {
            _viewModel = viewModel;
        }
    }
}

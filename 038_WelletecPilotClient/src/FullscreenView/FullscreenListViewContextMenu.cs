/*
 * Context menu for objects in the fullscreen list, built on ObjectsContextMenu with its own item
 * set for live objects.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.FullscreenView
{
	public class FullscreenListViewContextMenu : ObjectsContextMenu
	{
		public FullscreenListViewContextMenu(IContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context): base(model, extentions, context)
		{
		}
		/// <summary>
		/// Live objects get only sharing settings and properties. The WithSharingSettings result is
		/// passed into WithProperties.
		/// </summary>
		protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
		{
			MenuItemsProvider.WithProperties(MenuItemsProvider.WithSharingSettings(menu));
		}
	}
}

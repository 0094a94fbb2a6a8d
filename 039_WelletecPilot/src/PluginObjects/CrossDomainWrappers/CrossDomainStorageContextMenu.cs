/*
 * Forwards storage context menu building and item clicks to the wrapped menu from another
 * application domain. Any exception is turned into a PluginException tagged with the plugin name,
 * with the original as inner exception. The object's remoting lifetime is unlimited.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  class CrossDomainStorageContextMenu : MarshalByRefObject, IStorageContextMenu, IBaseContextMenu
  {
    private readonly IStorageContextMenu _storageContextMenu;
    private readonly string _extensionName;

    public CrossDomainStorageContextMenu(IStorageContextMenu storageContextMenu)
    {
      _storageContextMenu = storageContextMenu;
      // The name comes from the domain current at construction, not the one current when a menu
      // call fails.
      _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
    }

    public void BuildContextMenu(IMenuHost menuHost, IEnumerable<IStorageDataObject> selection)
    {
      try
      {
        _storageContextMenu.BuildContextMenu(menuHost, selection);
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    public void OnMenuItemClick(string itemName)
    {
      try
      {
                _storageContextMenu.OnMenuItemClick(itemName);
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}

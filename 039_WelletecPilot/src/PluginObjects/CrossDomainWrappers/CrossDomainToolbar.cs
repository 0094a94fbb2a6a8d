/*
 * Generic wrapper that lets a toolbar built for any context type be called from another
 * application domain. Build and item clicks go to the wrapped toolbar, and any exception is
 * rethrown as a PluginException with the plugin name and the original as inner exception.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK.Toolbar;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  class CrossDomainToolbar<TToolbarContext> : MarshalByRefObject, IToolbar<TToolbarContext>
  {
    private readonly IToolbar<TToolbarContext> _toolbar;
    private readonly string _extensionName;

    public CrossDomainToolbar(IToolbar<TToolbarContext> toolbar)
    {
      _toolbar = toolbar;
      _extensionName = AppDomainEx.GetPluginName(AppDomain.CurrentDomain);
    }

    public void Build(IToolbarBuilder builder, TToolbarContext context)
    {
      try
      {
        _toolbar.Build(builder, context);
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    public void OnToolbarItemClick(string itemName, TToolbarContext context)
    {
      try
      {
        _toolbar.OnToolbarItemClick(itemName, context);
      }
      catch (Exception ex)
      {
        throw new PluginException(_extensionName, ex);
      }
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService() => null;
  }
}

/*
 * Relays tab state saving and restoring to the wrapped handler across application domains. The out
 * values and the boolean result come back exactly as the wrapped handler set them.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  class CrossDomainTabStateHandler : MarshalByRefObject, ITabStateHandler
  {
    private readonly ITabStateHandler _handler;

    public CrossDomainTabStateHandler(ITabStateHandler handler)
    {
      _handler = handler;
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      return null;
    }

    public bool TrySaveTabState(Guid tabId, out Guid extensionId, out string state, out string tabTitle)
    {
      // The out parameters are assigned by the wrapped call, which satisfies the C# rule that
      // every out value is set before return.
      return _handler.TrySaveTabState(tabId, out extensionId, out state, out tabTitle);
    }

    public bool TryAddTabAndRestoreState(Guid extensionId, string state, Guid tabId)
    {
      return _handler.TryAddTabAndRestoreState(extensionId, state, tabId);
    }
  }
}

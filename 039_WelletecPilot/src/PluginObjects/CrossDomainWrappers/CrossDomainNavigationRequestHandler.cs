/*
 * Relays navigation requests to the wrapped handler and returns its answer unchanged. The wrapper
 * is a by-reference object, so another application domain can call it.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  class CrossDomainNavigationRequestHandler : MarshalByRefObject, INavigationRequestHandler
  {
    private readonly INavigationRequestHandler _handler;

    public CrossDomainNavigationRequestHandler(INavigationRequestHandler handler)
    {
      _handler = handler;
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      // Returning null gives the object an unlimited remoting lifetime, so a proxy held by another
      // domain does not lose its target through lease expiry.
      return null;
    }

    public bool OnNavigationRequested(INavigationTarget navigationTarget)
    {
      return _handler.OnNavigationRequested(navigationTarget);
    }
  }
}

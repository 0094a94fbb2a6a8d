/*
 * Forwards each notification to the wrapped handler across an application domain boundary and
 * returns its result; exceptions pass through unchanged.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  internal class CrossDomainNotificationsHandler : MarshalByRefObject, INotificationsHandler
  {
    /// <summary>
    /// Exposed internally so code in this assembly can reach the wrapped handler itself.
    /// </summary>
    internal INotificationsHandler NotificationsHandler { get; }
    public CrossDomainNotificationsHandler(INotificationsHandler notificationsHandler)
    {
      NotificationsHandler = notificationsHandler;
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      return null;
    }

    public bool Handle(INotification notification)
    {
      return NotificationsHandler.Handle(notification);
    }
  }
}

/*
 * Passes the command id, the description and Handle calls straight through to the wrapped command
 * handler without catching exceptions. It is a by-reference object usable from another application
 * domain.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK.Commands;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  class CrossDomainCommandHandler : MarshalByRefObject, ICommandHandler
  {
    private readonly ICommandHandler _handler;

    public CrossDomainCommandHandler(ICommandHandler handler)
    {
      _handler = handler;
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      // Returning a null lease means the remoting object never expires while its domain lives.
      return null;
    }
    public Guid CommandId => _handler.CommandId;

    public string Description => _handler.Description;

    public byte[] Handle(byte[] args)
    {
      return _handler.Handle(args);
    }
  }
}

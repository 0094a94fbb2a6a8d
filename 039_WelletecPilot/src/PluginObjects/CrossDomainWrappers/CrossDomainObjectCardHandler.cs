/*
 * Forwards object card handling and value change calls to a wrapped handler; deriving from
 * MarshalByRefObject lets callers in another application domain reach it through a proxy.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
    class CrossDomainObjectCardHandler : MarshalByRefObject, IObjectCardHandler
    {
        private readonly IObjectCardHandler _handler;

        public CrossDomainObjectCardHandler(IObjectCardHandler handler)
        {
            _handler = handler;
        }

        public bool Handle(IAttributeModifier modifier, ObjectCardContext context)
        {
            return _handler.Handle(modifier, context);
        }

        public bool OnValueChanged(IAttribute sender, AttributeValueChangedEventArgs args, IAttributeModifier modifier)
        {
            return _handler.OnValueChanged(sender, args, modifier);
        }

        /// <summary>
        /// Returning null gives this object an unlimited remoting lease, so its proxy is not
        /// disconnected after the default lease time while callers still hold it.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

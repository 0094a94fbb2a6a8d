/*
 * Base for the event context interfaces, supplying the event kind, server time, login and IP
 * address.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IBaseEventContext
    {
        EventKind EventKind { get; }

        DateTime ServerDateTime { get; }

        string Login { get; }

        string IpAddress { get; }
    }
}

/*
 * Immutable record of an authentication event that implements IAuthenticationContext. The
 * constructor copies the event kind, server time, login, address and message into get-only
 * properties, which cannot change afterwards.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class AuthenticationContext : IAuthenticationContext
    {
        public AuthenticationContext(EventKind eventKind, DateTime serverDateTime, string login, string address, string message)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            // The address argument is exposed as IpAddress.
            IpAddress = address;
            Message = message;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }

        public string IpAddress { get; }

        public string Login { get; }

        public string Message { get; }
    }
}

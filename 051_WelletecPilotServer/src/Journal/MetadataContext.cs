/*
 * Immutable record of a metadata event that implements IMetadataContext. It carries only the
 * common fields (event kind, server time, login and IP address), set once in the constructor.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class MetadataContext : IMetadataContext
    {
        public MetadataContext(EventKind eventKind, DateTime serverDateTime, string login, string ipAddress)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = ipAddress;
        }

        public EventKind EventKind { get; }

        public DateTime ServerDateTime { get; }

        public string Login { get; }

        public string IpAddress { get; }
    }
}

/*
 * Immutable record of a person-on-position change that implements IPersonPositionChangedContext.
 * It holds the common event fields and the position assignment data.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class PersonPositionChangedContext : IPersonPositionChangedContext
    {
        public PersonPositionChangedContext(EventKind eventKind, DateTime dateTimeUtc, string login, string address, INPersonOnPositionData personOnPositionData)
        {
            EventKind = eventKind;
            // The dateTimeUtc argument becomes ServerDateTime with no conversion, so the caller
            // decides the time kind.
            ServerDateTime = dateTimeUtc;
            Login = login;
            IpAddress = address;
            PersonOnPositionData = personOnPositionData;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }

        public string Login { get; }

        public INPersonOnPositionData PersonOnPositionData { get; }
    }
}

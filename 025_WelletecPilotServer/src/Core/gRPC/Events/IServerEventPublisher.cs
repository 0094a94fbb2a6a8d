/*
 * Declares raising of four server events, each matching one listener interface: session open or
 * close, license consumption, license change and reservation change.
 */
using System;
using Welletec.Pilot.Server.Core.gRPC.Sessions.Client;

namespace Welletec.Pilot.Server.Core.gRPC.Events;

public interface IServerEventPublisher
{
    void NotifyActiveSessionChanged(SessionRecord session, bool isOpened);

    void NotifyLicenseConsumptionChanged(Guid licenseId, int licenseType, int consumedCount);

    void NotifyLicenseChanged();

    void NotifyReservationsChanged();
}

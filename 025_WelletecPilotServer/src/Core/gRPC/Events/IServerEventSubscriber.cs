/*
 * Declares subscription for the four listener kinds; each Subscribe returns an IDisposable tied to
 * that one subscription.
 */
using System;
using Welletec.Pilot.Server.Core.Config;

namespace Welletec.Pilot.Server.Core.gRPC.Events;

public interface IServerEventSubscriber
{
    IDisposable Subscribe(IActiveSessionChangedListener listener);

    IDisposable Subscribe(ILicenseConsumptionChangedListener listener);

    IDisposable Subscribe(ILicenseChangedListener listener);

    IDisposable Subscribe(IReservationSettingsChangedListener listener);
}

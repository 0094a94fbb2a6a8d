/*
 * Online state both as a one-off check and as an IObservable<bool> stream.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IConnectionStateProvider
    {
        bool IsOnline();
        IObservable<bool> Subscribe();
    }
}

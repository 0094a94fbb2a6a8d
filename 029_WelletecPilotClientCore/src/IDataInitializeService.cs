/*
 * Exposes an initialized flag and an Initialized event for data setup.
 */
using System;

namespace Welletec.Pilot.ClientCore
{
    public interface IDataInitializeService
    {
        event EventHandler Initialized;
        bool IsInitialized { get; }
    }
}

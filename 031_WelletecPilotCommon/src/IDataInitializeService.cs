/*
 * Exposes an initialized flag and an Initialized event for data setup.
 */
using System;

namespace Welletec.Pilot.Common
{
    public interface IDataInitializeService
    {
        event EventHandler Initialized;
        bool IsInitialized { get; }
    }
}

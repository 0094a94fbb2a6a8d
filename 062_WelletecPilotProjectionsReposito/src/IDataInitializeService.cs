/*
 * Exposes an IsInitialized flag alongside an Initialized event that subscribers can handle.
 */
using System;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IDataInitializeService
    {
        event EventHandler Initialized;

        bool IsInitialized { get; }
    }
}

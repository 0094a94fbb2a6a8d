/*
 * Holds two contracts: one reports data initialization through a flag and an event, and the other
 * returns extension services by type and signals changes.
 */
namespace Welletec.Pilot.Client.Extensions
{
    using System;
    using System.Collections.Generic;
    using SDK;

    public interface IDataInitializeService
    {
        event EventHandler Initialized;

        bool IsInitialized { get; }
    }

    public interface IExtensionsService
    {
        IEnumerable<T> GetService<T>();

        event EventHandler Changed;
    }
}

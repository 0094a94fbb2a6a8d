/*
 * Extends the file context with an initialization flag, the event for it, and access to the
 * repository.
 */
using System;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IContext : IFileContext
    {
        event EventHandler Initialized;
        bool IsInitialized { get; }

        IProjectionsRepository GetRepository();
    }
}

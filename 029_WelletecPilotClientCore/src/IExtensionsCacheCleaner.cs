/*
 * Collects cache-clearing extensions, reports progress as a progress subject, and exposes the
 * extension currently clearing.
 */
using System;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK.ClearCache;

namespace Welletec.Pilot.ClientCore
{
    public interface IExtensionsCacheCleaner : IProgressSubject, IDisposable
    {
        IClearCache CurrentClearingExtension { get; }

        void AddExtension(IClearCache extension);
    }
}

/*
 * Pairs a Guid identity with a WeakReference, so the referenced object can still be
 * garbage-collected while this handler is held.
 */
using System;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    class ServerCommandApiHandler
    {
        public Guid Identity { get; set; }
        public WeakReference Reference { get; set; }

        public ServerCommandApiHandler(Guid identity, WeakReference reference)
        {
            Identity = identity;
            Reference = reference;
        }
    }
}

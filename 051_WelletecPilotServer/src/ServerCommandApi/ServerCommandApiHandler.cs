/*
 * Pairs a Guid identity with a WeakReference, which does not by itself keep its target alive.
 */
using System;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    internal class ServerCommandApiHandler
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

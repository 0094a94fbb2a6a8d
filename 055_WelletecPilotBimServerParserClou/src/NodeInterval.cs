/*
 * Bundles an id range with a callback taking a V3f and C4b pair.
 */
using Aardvark.Base;
using System;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    internal struct NodeInterval
    {
        public ulong startId;
        public ulong endId;
        public Action<(V3f, C4b)> action;
    }
}

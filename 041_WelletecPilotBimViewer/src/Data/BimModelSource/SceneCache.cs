/*
 * Shared scene state held in two concurrent dictionaries: loaded node ids, and per-Guid sets of
 * type/root id pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public class SceneCache
    {
        /// <summary>
        /// Used as a concurrent set: only keys matter; the byte value carries nothing.
        /// </summary>
        public ConcurrentDictionary<IfcNodeId, byte> LoadedNodes { get; set; } = new ConcurrentDictionary<IfcNodeId, byte>();
        public ConcurrentDictionary<Guid, HashSet<(int TypeId, int RootId)>> GeometryHash { get; set; } = new ConcurrentDictionary<Guid, HashSet<(int TypeId, int RootId)>>();
    }
}

/*
 * Disposable reader of per-part node info indexes, registered by part Guid and directory,
 * returning a NodeInfoCollection per part Guid.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public interface INodeInfoIndexReader : IDisposable
    {
        void AddIndex(Guid modelPartId, string modelPartIndexDir);

        void RemoveIndex(Guid modelPartId);

        Dictionary<Guid, NodeInfoCollection> GetInfo(List<Guid> modelParts = null);
    }
}

/*
 * Disposable index reader: register a part's index directory, then read that part's map from
 * parent Guid to child Guids.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public interface IParentToChildrenIndexReader : IDisposable
    {
        void AddIndex(Guid modelPartId, string modelPartIndexDir);
        IReadOnlyDictionary<Guid, List<Guid>> GetParentToChildrenHierarchy(Guid modelPartId);
    }
}

/*
 * A read-only collection of collisions with lookups by collision id. It carries a flag for older
 * data that lacks model part ids, a fluent setter for that flag, and a Guid-to-integer model part
 * map.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils.CollisionDetector;

namespace Welletec.Pilot.BimUtils
{
    public interface ICollisionResults : IReadOnlyCollection<ICollision>
    {
        [Obsolete("Use ById()")]
        ICollision ByOldId(CollisionId id);

        ICollision ById(CollisionId id);

        ICollision ByIdIteratig(CollisionId id);

        bool IsOldVersionWithoutModelPartIds { get; }

        ICollisionResults WithIsOldVersionWithoutModelPartId(bool flag);
        
        Dictionary<Guid, int> ModelPartIdMap { get; }
    }
}

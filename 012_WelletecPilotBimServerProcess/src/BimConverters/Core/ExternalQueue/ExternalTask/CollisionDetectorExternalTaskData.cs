using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask
{
    /// <summary>
    /// What a "pilot.bim.collisions.detect" task asks for: the collisions journal and the two
    /// search sets to test against each other.
    /// </summary>
    [ProtoContract]
    public class CollisionDetectorExternalTaskData
    {
        public CollisionDetectorExternalTaskData()
        {
        }

        public CollisionDetectorExternalTaskData(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet)
        {
            ObjectId = objectId;
            LeftSearchSet = leftSearchSet;
            RightSearchSet = rightSearchSet;
        }

        [ProtoMember(1)]
        public Guid ObjectId { get; set; }

        [ProtoMember(2)]
        public List<Guid> LeftSearchSet { get; set; }

        [ProtoMember(3)]
        public List<Guid> RightSearchSet { get; set; }
    }
}

/*
 * Protobuf message for a collision-detection task: an object id and two lists of Guids, serialized
 * as fields 1, 2 and 3.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.Server.ExternalTasks.BimPretender
{
    [ProtoContract]
    internal class CollisionDetectorExternalTaskData
    {
        /// <summary>
        /// An empty constructor lets protobuf-net create the object before it fills the members.
        /// </summary>
        public CollisionDetectorExternalTaskData()
        {
        }

        public CollisionDetectorExternalTaskData(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet)
        {
            ObjectId = objectId;
            // The lists are stored by reference, so later changes to the caller's lists show up
            // here.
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

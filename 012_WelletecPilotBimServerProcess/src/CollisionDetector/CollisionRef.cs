/*
 * Value record of one collision between two objects, holding its mesh geometry and a
 * weak-collision flag.
 */
using System;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    internal struct CollisionRef
    {
        public Guid FirstId;
        public Guid SecondId;
        public ModelMesh[] CollisionMesh;
        public bool IsWeakCollision;
    }
}

/*
 * Identifies an unordered pair of IFC nodes. The constructor puts the node with the larger NodeId
 * first, so (a, b) and (b, a) give the same FirstId and SecondId. Equality and hashing are built
 * on that fixed order, which lets the pair serve as a dictionary or set key.
 */
namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class CollisionClusterId
    {
        public CollisionClusterId(IfcNodeId id1, IfcNodeId id2)
        {
            // When the NodeIds are equal, id1 stays first, so the stored order then follows the
            // argument order.
            if (id1.NodeId.CompareTo(id2.NodeId) >= 0)
            {
                FirstId = id1;
                SecondId = id2;
            }
            else
            {
                FirstId = id2;
                SecondId = id1;
            }
        }

        public IfcNodeId FirstId { get; }
        public IfcNodeId SecondId { get; }

        protected bool Equals(CollisionClusterId other)
        {
            return FirstId.Equals(other.FirstId) && SecondId.Equals(other.SecondId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a subclass never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((CollisionClusterId) obj);
        }
        
        public override int GetHashCode()
        {
            // Multiplying by 397 makes the hash depend on order, and unchecked lets overflow wrap
            // instead of throwing.
            return unchecked((FirstId.GetHashCode() * 397) ^ SecondId.GetHashCode());
        }

        public override string ToString()
        {
            return $"{FirstId} {SecondId}";
        }
    }
}

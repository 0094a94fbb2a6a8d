/*
 * Compares participants by PositionId alone, which is also the hash code.
 */
namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public class Participant
    {
        public int PositionId { get; set; }
        protected bool Equals(Participant other)
        {
            return PositionId == other.PositionId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so a subclass instance never equals a base
            // instance with the same PositionId.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Participant)obj);
        }

        public override int GetHashCode()
        {
            return PositionId;
        }
    }
}

/*
 * Base template participant, identified by position id. Equality also requires the same runtime
 * type, so a Participant and an Executor with equal PositionId are unequal.
 */
namespace Welletec.Pilot.Client.Tasks.TaskTemplates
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
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Participant) obj);
        }

        public override int GetHashCode()
        {
            return PositionId;
        }
    }
}

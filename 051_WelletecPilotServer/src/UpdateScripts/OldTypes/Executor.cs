/*
 * Extends Participant with a role and deadline settings, and layers value equality for these
 * fields on top of the base class comparison. Equals requires the same runtime type, then base
 * equality, then each of the five added fields. The hash starts from the base hash and folds in
 * the added fields one at a time.
 */
using System;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public class Executor : Participant
    {
        public string Role { get; set; }
        public bool IsDeadlineSet { get; set; }
        public int DeadlineDays { get; set; }
        public DateTime DeadlineTime { get; set; }
        public bool IsRelativeDeadline { get; set; }

        protected bool Equals(Executor other)
        {
            // Base equality is checked first, so any mismatch in the Participant part ends the
            // comparison before the role and deadline fields are read.
            return base.Equals(other) && string.Equals(Role, other.Role) && IsDeadlineSet == other.IsDeadlineSet && DeadlineDays == other.DeadlineDays && DeadlineTime.Equals(other.DeadlineTime) && IsRelativeDeadline.Equals(other.IsRelativeDeadline);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Executor)obj);
        }

        public override int GetHashCode()
        {
            // IsRelativeDeadline is compared in Equals but not folded into the hash. Equal objects
            // still get equal hashes.
            var hashCode = base.GetHashCode();
            hashCode = (hashCode * 397) ^ (Role != null ? Role.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ IsDeadlineSet.GetHashCode();
            // DeadlineDays is XORed in directly as its int value, because an int is its own hash.
            hashCode = (hashCode * 397) ^ DeadlineDays;
            hashCode = (hashCode * 397) ^ DeadlineTime.GetHashCode();
            return hashCode;
        }
    }
}

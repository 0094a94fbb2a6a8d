/*
 * An executor is a participant with a role and deadline settings: whether a deadline is set, a day
 * count, a time, and whether the deadline is relative. Equality adds all of these to the inherited
 * position check.
 */
using System;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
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
            // base.Equals(other) binds to Participant's protected overload, so PositionId is
            // compared first.
            return base.Equals(other) && string.Equals(Role, other.Role) && IsDeadlineSet == other.IsDeadlineSet && DeadlineDays == other.DeadlineDays && DeadlineTime.Equals(other.DeadlineTime) && IsRelativeDeadline.Equals(other.IsRelativeDeadline);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Executor) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // IsRelativeDeadline is not mixed in, so executors that differ only there hash
                // alike while Equals still tells them apart.
                int hashCode = base.GetHashCode();
                hashCode = (hashCode*397) ^ (Role != null ? Role.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ IsDeadlineSet.GetHashCode();
                hashCode = (hashCode*397) ^ DeadlineDays;
                hashCode = (hashCode*397) ^ DeadlineTime.GetHashCode();
                return hashCode;
            }
        }
    }
}

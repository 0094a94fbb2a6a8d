/*
 * Participant whose equality and hash code rest only on PositionId, so two participants with the
 * same position compare equal.
 */
namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    /// <summary>
    /// Участник.
    /// </summary>
    public class Participant
    {
        /// <summary>
        /// Id должности участника.
        /// </summary>
        public int PositionId { get; set; }

        protected bool Equals(Participant other)
        {
            return PositionId == other.PositionId;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a derived instance never equals a base
            // Participant with the same PositionId.
            if (obj.GetType() != GetType()) return false;
            return Equals((Participant)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return PositionId;
        }
    }
}

/*
 * Describes one template attachment; two attachments are equal when their runtime type, Source and
 * Id all match.
 */
namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class Attachment
    {
        public AttachmentSource Source { get; set; }
        public System.Guid Id { get; set; }

        protected bool Equals(Attachment other)
        {
            return Source == other.Source && Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Attachment) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply wrap on overflow; for example Source 2 gives 794,
                // which is XORed with the Id hash.
                return ((int) Source*397) ^ Id.GetHashCode();
            }
        }
    }
}

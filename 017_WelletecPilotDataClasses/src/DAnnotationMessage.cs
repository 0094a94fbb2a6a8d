/*
 * Represents a message attached to an annotation through AnnotationId, with author, text, time and
 * an optional status. Equals and GetHashCode compare every property. They treat Status by its
 * StatusName and IconString rather than by reference, so two messages holding separate but equal
 * status objects are equal and hash alike.
 */
namespace Welletec.Pilot.DataClasses
{
    using System;

    [Serializable]
    public class DAnnotationMessage
    {
        public override int GetHashCode()
        {
            unchecked
            {
                // A null Author or Text contributes 0, and unchecked lets the 397 multiplications
                // wrap.
                var hashCode = (Author != null ? Author.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ DateTime.GetHashCode();
                hashCode = (hashCode*397) ^ Id.GetHashCode();
                hashCode = (hashCode*397) ^ AnnotationId.GetHashCode();
                hashCode = (hashCode*397) ^ AuthorUserId.GetHashCode();
                // Status contributes its two strings, so the hash agrees with Equals, which
                // compares those same strings.
                hashCode = (hashCode * 397) ^ (Status?.StatusName.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Status?.IconString?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
        
        public string Author { get; set; }
        public string Text { get; set; }
        public DateTime DateTime { get; set; }
        public Guid Id { get; set; }
        public Guid AnnotationId { get; set; }
        public Guid AuthorUserId { get; set; }
        public AnnotationStatus Status { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as DAnnotationMessage;
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (Author != other.Author)
                return false;

            if (Text != other.Text)
                return false;

            if (!DateTime.Equals(other.DateTime))
                return false;

            if (!Id.Equals(other.Id))
                return false;

            if (!AnnotationId.Equals(other.AnnotationId))
                return false;

            if (!AuthorUserId.Equals(other.AuthorUserId))
                return false;

            // When both statuses are set, their contents are compared. Otherwise ReferenceEquals
            // passes only when both are null, so a null status and a non-null one are unequal.
            if (Status != null && other.Status != null)
            {
                if (Status.StatusName != other.Status.StatusName) 
                    return false;
                if (Status.IconString != other.Status.IconString) 
                    return false;
            }
            else
            {
                if (!ReferenceEquals(Status, other.Status))
                    return false;
            }

            return true;
        }
    }
}

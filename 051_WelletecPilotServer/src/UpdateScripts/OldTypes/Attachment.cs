/*
 * Gives an attachment reference value equality: two instances are equal when they have the same
 * runtime type, Source and Id, and equal instances produce equal hashes.
 */
using System;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    public class Attachment
    {
        public AttachmentSource Source { get; set; }
        public Guid Id { get; set; }

        protected bool Equals(Attachment other)
        {
            return Source == other.Source && Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Attachment)obj);
        }

        public override int GetHashCode()
        {
            // Source is cast to int and multiplied by 397 before being XORed with the Guid hash,
            // so a Source value of 1 contributes 397.
            return ((int)Source * 397) ^ Id.GetHashCode();
        }
    }
}

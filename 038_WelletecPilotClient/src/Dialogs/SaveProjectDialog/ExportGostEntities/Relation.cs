/*
 * A relation written as XML attributes. Equality and the hash code use only Id, Type and Name.
 * TargetId and VersionId are ignored, so two relations that differ only in target or version
 * compare equal. A hash set keeps only one of them.
 */
using System;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Relation
    {
        public Relation() { }

        public Relation(Guid id, Guid targetId, RelationType type, string name, DateTime versionId)
        {
            Id = id;
            TargetId = targetId;
            Type = type;
            Name = name;
            VersionId = versionId;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public Guid TargetId { get; set; }

        [XmlAttribute]
        public RelationType Type { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public DateTime VersionId { get; set; }

        protected bool Equals(Relation other)
        {
            return Id.Equals(other.Id) && Type == other.Type && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Comparing exact runtime types means an instance of a subclass never equals a plain
            // Relation.
            if (obj.GetType() != GetType())
                return false;

            return Equals((Relation)obj);
        }

        /// <summary>
        /// Built from the same three fields as Equals, so equal relations always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // Unchecked lets the multiplication wrap instead of throwing in a checked build;
            // multiplying by 397 mixes each field into the result.
            unchecked
            {
                var hashCode = Id.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Type;
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}

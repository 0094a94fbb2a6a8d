/*
 * Defines an XML-serializable tree of autofill rules. Settings hold types by name, each type holds
 * field lists tagged with an extensions string, and each field pairs a PilotAttr with a FileField
 * and a ParentTypeName. Equality runs down the tree: each level compares its own strings and then
 * its lists element by element through the next level's Equals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.Common
{
    [System.Serializable]
    public class AutoFillSettings
    {
        /// <summary>
        /// Starting with an empty list lets Equals call SequenceEqual on Types without a null check
        /// for a newly built instance.
        /// </summary>
        public AutoFillSettings()
        {
            Types = new List<AutoFillType>();
        }

        /// <summary>
        /// Each entry is written as a repeated Type element directly under the root, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("Type")]
        public List<AutoFillType> Types { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means an instance of a derived class never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((AutoFillSettings) obj);
        }

        protected bool Equals(AutoFillSettings other)
        {
            // Order matters: the same types in another order compare unequal.
            return Types.SequenceEqual(other.Types);
        }

        public override int GetHashCode()
        {
            return Types?.GetHashCode() ?? 0;
        }
    }

    [System.Serializable]
    public class AutoFillType
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlElement]
        public List<AutofillFieldsList> Fields { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AutoFillType) obj);
        }

        protected bool Equals(AutoFillType other)
        {
            // Two null Fields lists are equal through ReferenceEquals; one null and one filled
            // list are not.
            return string.Equals(Name, other.Name) && (ReferenceEquals(Fields, other.Fields) || (Fields != null && other.Fields != null && Fields.SequenceEqual(other.Fields)));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name?.GetHashCode() ?? 0) * 397) ^ (Fields != null ? Fields.GetHashCode() : 0);
            }
        }
    }

    public class AutofillFieldsList
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading.
        /// </summary>
        public AutofillFieldsList()
        {
        }

        public AutofillFieldsList(string extension, List<AutofillField> fields)
        {
            Extensions = extension;
            Fields = fields;
        }
        [XmlAttribute("Extensions")]
        public string Extensions { get; set; }
        /// <summary>
        /// Fields serialize as repeated Field elements inside each list element.
        /// </summary>
        [XmlElement("Field")]
        public List<AutofillField> Fields { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AutofillFieldsList) obj);
        }

        protected bool Equals(AutofillFieldsList other)
        {
            // Extensions is compared as one whole string, so the same extensions listed
            // differently count as different.
            return string.Equals(Extensions, other.Extensions) && (ReferenceEquals(Fields, other.Fields) || (Fields != null && other.Fields != null && Fields.SequenceEqual(other.Fields)));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Extensions != null ? Extensions.GetHashCode() : 0) * 397) ^ (Fields != null ? Fields.GetHashCode() : 0);
            }
        }
    }

    [System.Serializable]
    public class AutofillField
    {
        [XmlAttribute]
        public string PilotAttr { get; set; }
        [XmlAttribute]
        public string FileField { get; set; }
        [XmlAttribute]
        public string ParentTypeName { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AutofillField) obj);
        }

        protected bool Equals(AutofillField other)
        {
            return string.Equals(PilotAttr, other.PilotAttr) && string.Equals(FileField, other.FileField) && string.Equals(ParentTypeName, other.ParentTypeName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply-and-xor by 397 wrap on overflow instead of throwing
                // in a checked build.
                var hashCode = (PilotAttr != null ? PilotAttr.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (FileField != null ? FileField.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (ParentTypeName != null ? ParentTypeName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}

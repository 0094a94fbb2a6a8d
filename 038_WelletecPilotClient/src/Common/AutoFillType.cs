/*
 * Describes the XML shape of auto-fill rules: a named type holds lists of fields grouped under an
 * Extensions attribute, and each field pairs a PilotAttr value with a FileField and a
 * ParentTypeName. All three classes compare by value, member by member and list element by list
 * element in order. A whole rule tree can therefore be compared with one Equals call made from the
 * settings root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Common
{
    [Serializable]
    public class AutoFillType
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement]
        public List<AutofillFieldsList> Fields { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so an instance of a derived class never
            // equals a base instance, even when they hold the same data.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AutoFillType) obj);
        }

        protected bool Equals(AutoFillType other)
        {
            // Two Fields lists are equal when they are the same reference (including both null) or
            // are both non-null with equal elements in the same order; a null list and an empty
            // list compare unequal.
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
        public AutofillFieldsList()
        {
        }

        public AutofillFieldsList(string extension, List<AutofillField> fields)
        {
            // The given list is stored as passed, so later changes the caller makes to it show up
            // here.
            Extensions = extension;
            Fields = fields;
        }

        [XmlAttribute("Extensions")]
        public string Extensions { get; set; }

        [XmlElement("Field")]
        public List<AutofillField> Fields { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AutofillFieldsList) obj);
        }

        protected bool Equals(AutofillFieldsList other)
        {
            // Same rule as in AutoFillType: Extensions must match exactly, and both lists must be
            // the same reference or hold equal fields in the same order.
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

    [Serializable]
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
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AutofillField) obj);
        }

        protected bool Equals(AutofillField other)
        {
            // Plain string comparison: case matters, and null equals only null, so a missing
            // attribute differs from an empty one.
            return string.Equals(PilotAttr, other.PilotAttr) && string.Equals(FileField, other.FileField) && string.Equals(ParentTypeName, other.ParentTypeName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The three strings are combined by repeatedly multiplying by 397 and XOR-ing in
                // the next hash, with null counting as 0; unchecked lets the multiplication wrap
                // on overflow instead of throwing.
                var hashCode = (PilotAttr != null ? PilotAttr.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FileField != null ? FileField.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ParentTypeName != null ? ParentTypeName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}

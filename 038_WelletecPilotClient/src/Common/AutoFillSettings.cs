/*
 * Root of the XML auto-fill configuration: a list of auto-fill types, each serialized as a Type
 * element, compared with another root by value and in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Common
{
    [Serializable]
    public class AutoFillSettings
    {
        public AutoFillSettings()
        {
            Types = new List<AutoFillType>();
        }

        [XmlElement("Type")]
        public List<AutoFillType> Types { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AutoFillSettings) obj);
        }

        protected bool Equals(AutoFillSettings other)
        {
            // Order counts: the same types in another order compare unequal, and each pair is
            // compared with AutoFillType.Equals.
            return Types.SequenceEqual(other.Types);
        }

        public override int GetHashCode()
        {
            return Types?.GetHashCode() ?? 0;
        }
    }
}

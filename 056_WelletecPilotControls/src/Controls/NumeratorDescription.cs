/*
 * Models counters as a three-level tree: a CounterDescriptionList holds CounterDescriptions, and
 * each of those has a name and a list of NumeratorDescriptions, each a name plus a format string.
 * Each level can flatten its children into one string, built from NumeratorDescription.ToString.
 * Equality is by value and depends on order: lists are compared element by element, and hashes
 * fold the elements with the factor 397.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Controls.Controls
{
    public class NumeratorDescription
    {
        /// <summary>
        /// Static and writable, so changing it alters the ToString output of every instance and
        /// every flattened list string.
        /// </summary>
        public static string Delimiter = "\r\n";
        public static string Separator = ", ";

        public string DescriptionName { get; set; }
        public string FormatString { get; set; }

        /// <summary>
        /// With DescriptionName "A" and FormatString "x" this yields "A, x\r\n". With no name it
        /// yields "x\r\n".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(DescriptionName))
            {
                return $"{DescriptionName}{Separator}{FormatString}{Delimiter}";
            }
            return $"{FormatString}{Delimiter}";
        }

        protected bool Equals(NumeratorDescription other)
        {
            // Ordinal comparison; two null values count as equal.
            return string.Equals(DescriptionName, other.DescriptionName) && string.Equals(FormatString, other.FormatString);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a derived instance never equals a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((NumeratorDescription) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The name hash is multiplied by 397 and XORed with the format hash. A null member
                // contributes 0.
                return ((DescriptionName != null ? DescriptionName.GetHashCode() : 0)*397) ^ (FormatString != null ? FormatString.GetHashCode() : 0);
            }
        }
    }

    public class CounterDescriptionList
    {
        public List<CounterDescription> Descriptions { get; set; }

        public CounterDescriptionList()
        {
            Descriptions = new List<CounterDescription>();
        }

        public string DescriptionsAsString
        {
            // Concatenates each counter's flattened string in list order. Counter names do not
            // appear in the result.
            get { return Descriptions.Aggregate(string.Empty, (current, counterDescription) => current + counterDescription.DescriptionsAsString); }
        }

        protected bool Equals(CounterDescriptionList other)
        {
            // Compares element by element in order using CounterDescription.Equals, so the same
            // items in a different order are unequal.
            return Descriptions.SequenceEqual(other.Descriptions);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CounterDescriptionList) obj);
        }

        public override int GetHashCode()
        {
            // Folds each element as hash*397 XOR element hash, starting at 0. A null list or a
            // null element contributes 0.
            return Descriptions?.Aggregate(0, (hash, d) => unchecked((hash * 397) ^ (d != null ? d.GetHashCode() : 0))) ?? 0;
        }
    }

    public class CounterDescription
    {
        public string CounterName { get; set; }
        public List<NumeratorDescription> Descriptions { get; set; } 

        public CounterDescription()
        {
            Descriptions = new List<NumeratorDescription>();
        }

        public string DescriptionsAsString
        {
            // String concatenation calls NumeratorDescription.ToString on each entry, so each one
            // ends with Delimiter.
            get { return Descriptions.Aggregate(string.Empty, (current, description) => current + description); }
        }


        protected bool Equals(CounterDescription other)
        {
            // Both the name and the ordered numerator list must match.
            return string.Equals(CounterName, other.CounterName) && Descriptions.SequenceEqual(other.Descriptions);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CounterDescription) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The counter-name hash times 397 is XORed with the numerator list folded the same
                // way as in CounterDescriptionList.
                return ((CounterName != null ? CounterName.GetHashCode() : 0)*397) ^ (Descriptions != null ? Descriptions.Aggregate(0, (hash, d) => unchecked((hash * 397) ^ (d != null ? d.GetHashCode() : 0))) : 0);
            }
        }
    }
}

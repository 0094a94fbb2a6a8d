/*
 * Converts a list of counter descriptions to and from an XML string and builds display text from
 * it. One cached XmlSerializer handles both directions: Serialize writes into memory and decodes
 * the bytes as UTF-8, and Deserialize encodes the text back and reads it. Empty input and any
 * failed read both yield an empty list. Each CounterDescriptionList holds CounterDescriptions,
 * each of which holds NumeratorDescriptions, and equality walks these nested lists in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses
{
    public static class NumeratorDeclarationListSerializer
    {
        /// <summary>
        /// Built once when the class is first used, with the nested description types passed as
        /// extra types.
        /// </summary>
        private static readonly XmlSerializer CachedSerializer = new XmlSerializer(typeof(CounterDescriptionList), GetKnownTypes());

        public static string Serialize(CounterDescriptionList input)
        {
            XmlSerializer serializer = CachedSerializer;
            using (MemoryStream memStm = new MemoryStream())
            {
                serializer.Serialize(memStm, input);
                // The bytes in the memory stream are decoded as UTF-8 to give the returned string.
                return Encoding.UTF8.GetString(memStm.ToArray());
            }
        }

        public static CounterDescriptionList Deserialize(string input)
        {
            // Null or "" gives a new list with no descriptions, DeferredRegistration false and
            // DraftText null.
            if(string.IsNullOrEmpty(input))
                return new CounterDescriptionList();

            XmlSerializer serializer = CachedSerializer;
            byte[] byteArray = Encoding.UTF8.GetBytes(input);
            using (var memStm = new MemoryStream(byteArray))
            {
                try
                {
                    return (CounterDescriptionList)serializer.Deserialize(memStm);
                }
                catch (Exception)
                {
                    // Every exception, malformed XML included, is swallowed here, so callers
                    // cannot tell bad input from an empty list.
                    return new CounterDescriptionList();
                }
            }
        }

        private static Type[] GetKnownTypes()
        {
            return new[] { typeof(CounterDescriptionList), typeof(CounterDescription), typeof(NumeratorDescription) };
        }
    }

    public class CounterDescriptionList
    {
        public bool DeferredRegistration { get; set; }

        public string DraftText { get; set; }

        public List<CounterDescription> Descriptions { get; set; }

        public CounterDescriptionList()
        {
            Descriptions = new List<CounterDescription>();
        }

        public string DescriptionsAsString(Func<CounterDescription, bool> condition = null)
        {
            // A null condition uses every description; otherwise only the matching ones are
            // joined.
            var list = condition != null 
                ? Descriptions.Where(condition).ToList() 
                : Descriptions;
            // Each counter adds its own joined lines, so counters yielding "A, x\r\n" and "y\r\n"
            // give "A, x\r\ny\r\n".
            return list.Aggregate(string.Empty, (current, counterDescription) => current + counterDescription.DescriptionsAsString);
        }


        protected bool Equals(CounterDescriptionList other)
        {
            // Only Descriptions are compared; DeferredRegistration and DraftText do not affect
            // equality.
            return Descriptions.SequenceEqual(other.Descriptions);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CounterDescriptionList)obj);
        }

        public override int GetHashCode()
        {
            // Null entries contribute 0, and each step multiplies the running hash by 397 before
            // the XOR.
            return (Descriptions != null ? Descriptions.Aggregate(0, (hash, d) => unchecked((hash * 397) ^ (d != null ? d.GetHashCode() : 0))) : 0);
        }
    }

    public class CounterDescription
    {
        public string CounterName { get; set; }

        public List<NumeratorDescription> Descriptions { get; set; }
        public int ResetPeriod { get; set; }
        public List<int> VisibleToOrgUnitsIds { get; set; }

        public CounterDescription()
        {
            Descriptions = new List<NumeratorDescription>();
            VisibleToOrgUnitsIds = new List<int>();
        }


        public string DescriptionsAsString
        {
            get { return Descriptions.Aggregate(string.Empty, (current, description) => current + description.ToString()); }
        }

        protected bool Equals(CounterDescription other)
        {
            // ResetPeriod is not compared, so counters that differ only in it are equal.
            return string.Equals(CounterName, other.CounterName) && Descriptions.SequenceEqual(other.Descriptions) && VisibleToOrgUnitsIds.SequenceEqual(other.VisibleToOrgUnitsIds);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CounterDescription)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses only CounterName and Descriptions, which are a subset of the
                // fields Equals compares, so equal objects still hash alike.
                return ((CounterName != null ? CounterName.GetHashCode() : 0) * 397) ^ (Descriptions != null ? Descriptions.Aggregate(0, (hash, d) => unchecked((hash * 397) ^ (d != null ? d.GetHashCode() : 0))) : 0);
            }
        }
    }

    public class NumeratorDescription 
    {
        /// <summary>
        /// Delimiter ends every line produced by ToString, and Separator sits between the name and
        /// the format.
        /// </summary>
        public static string Delimiter = "\r\n";
        public static string Deferred = "@deferred:";
        public static string Separator = ", ";

        public string DescriptionName { get; set; }
        public string FormatString { get; set; }


        public override string ToString()
        {
            // With DescriptionName "A" and FormatString "x" this gives "A, x\r\n"; with an empty
            // name it gives "x\r\n".
            return string.IsNullOrEmpty(DescriptionName)
                ? FormatString + Delimiter
                : DescriptionName + Separator + FormatString + Delimiter;
        }

        protected bool Equals(NumeratorDescription other)
        {
            return string.Equals(DescriptionName, other.DescriptionName) &&
                string.Equals(FormatString, other.FormatString);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((NumeratorDescription)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((DescriptionName != null ? DescriptionName.GetHashCode() : 0) * 397) ^ (FormatString != null ? FormatString.GetHashCode() : 0);
            }
        }
    }
}

/*
 * Turns a list of position-source strings into two groups: numeric org unit ids, and attribute
 * names marked with a leading '&'. It can pack both groups back into strings and can resolve all
 * org unit ids that apply to an object. The two list properties are filled only by the parsing
 * constructor. ExtractAllOrgUnits returns the fixed ids first, then the ids stored in the named
 * attributes of the given attribute dictionary.
 */
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Security
{
    class AttributePermissionInfo
    {
        /// <summary>
        /// Prefix that tells an attribute name apart from a numeric org unit id, in both parsing
        /// and packing.
        /// </summary>
        private const char ATTRIBUTE_NAME_MARKER = '&';

        public AttributePermissionInfo()
        {
            OrgUnits = new List<int>();
            OrgUnitAttributes = new List<string>();
        }

        public AttributePermissionInfo(IAttribute attribute) : this(attribute.EditableForPositionsSource) { }

        /// <summary>
        /// A null source leaves both lists empty. Example: "&amp;Owner" adds "Owner" to
        /// OrgUnitAttributes, "42" adds 42 to OrgUnits, and "abc" or "" is dropped because TryParse
        /// fails.
        /// </summary>
        public AttributePermissionInfo(IEnumerable<string> editableForPositionsSource) : this()
        {
            if (editableForPositionsSource == null)
                return;

            foreach (var value in editableForPositionsSource)
            {
                if (value.Length > 0 && value[0] == ATTRIBUTE_NAME_MARKER)
                {
                    OrgUnitAttributes.Add(value.Substring(1));
                    continue;
                }

                if (int.TryParse(value, out int id))
                    OrgUnits.Add(id);
            }
        }

        public List<int> OrgUnits { get; }
        public List<string> OrgUnitAttributes { get; }

        /// <summary>
        /// Attribute entries come first, with the marker put back on. Union removes duplicates, so
        /// a repeated id such as 42, 42 packs to a single "42".
        /// </summary>
        public string[] PackToStringArray() => 
            OrgUnitAttributes
                .Select(x => string.Format("{0}{1}", ATTRIBUTE_NAME_MARKER, x))
                .Union(OrgUnits.Select(x => x.ToString())).ToArray();

        public IEnumerable<int> ExtractAllOrgUnits(IDataObject obj)
        {
            return ExtractAllOrgUnits(obj.Attributes);
        }

        /// <summary>
        /// Runs lazily as an iterator. An attribute that is missing, null or not an int[] adds
        /// nothing, so an int value of 7 is skipped while new[] {7, 9} yields 7 and 9.
        /// </summary>
        public IEnumerable<int> ExtractAllOrgUnits(IDictionary<string, object> attributes)
        {
            foreach (var orgUnit in OrgUnits)
                yield return orgUnit;

            if (OrgUnitAttributes == null)
                yield break;

            if (attributes == null)
                yield break;

            foreach (var name in OrgUnitAttributes)
            {
                if (attributes.TryGetValue(name, out var value) && value != null)
                {
                    if (value is int[] posIds)
                    {
                        foreach (var id in posIds)
                            yield return id;
                    }
                }
            }
        }
    }
}

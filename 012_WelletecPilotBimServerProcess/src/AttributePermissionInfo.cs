/*
 * Parses a list of permission strings into numeric ids and attribute names, and later resolves
 * them against an object's attribute values. Entries that start with '&' are kept as attribute
 * names without the marker. Other entries are parsed as integers and dropped if parsing fails.
 * PackToStringArray rebuilds the string form. ExtractAllOrgUnits yields the direct ids first, then
 * the int arrays stored under the named attributes.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Контейнер для хранения разрешений на макс-ие, считанные из атрибута EditableForPositions.
    /// <remarks>Данный атрибут может содержать id макс-ий либо имена атрибутов с макс-иями. Метод <see cref="ExtractAllOrgUnits"/> возвращает перечисления id макс-ий из данного разрешения.</remarks>
    /// </summary>
    internal class AttributePermissionInfo
    {
        /// <summary>
        /// Prefix that marks an attribute name rather than a numeric id; the entry "&amp;Foo" is
        /// stored as the attribute name "Foo".
        /// </summary>
        private const char ATTRIBUTE_NAME_MARKER = '&';

        public AttributePermissionInfo()
        {
            OrgUnits = new List<int>();
            OrgUnitAttributes = new List<string>();
        }

        public AttributePermissionInfo(INAttribute attribute) : this(attribute.EditableForPositionsSource)
        {
        }

        public AttributePermissionInfo(IEnumerable<string> editableForPositionsSource)
            : this()
        {
            if (editableForPositionsSource == null) return;
            foreach (var value in editableForPositionsSource)
            {
                // The length check keeps an empty string from being indexed; an empty entry then
                // fails TryParse and is ignored.
                if (value.Length > 0 && value[0] == ATTRIBUTE_NAME_MARKER)
                    OrgUnitAttributes.Add(value.Substring(1));
                else
                {
                    // Entries without the marker that are not integers, such as "abc", are skipped
                    // silently.
                    if (int.TryParse(value, out var orgUnitId))
                        OrgUnits.Add(orgUnitId);
                }
            }
        }

        public List<int> OrgUnits { get; }
        public List<string> OrgUnitAttributes { get; }

        public string[] PackToStringArray()
        {
            // Union drops duplicates and puts attribute entries first, so ["5", "&A", "&A"] packs
            // back as ["&A", "5"].
            return OrgUnitAttributes.Select(x => $"{ATTRIBUTE_NAME_MARKER}{x}")
                                    .Union(OrgUnits.Select(x => x.ToString()))
                                    .ToArray();
        }

        public IEnumerable<int> ExtractAllOrgUnits(INObject obj)
        {
            return ExtractAllOrgUnits(obj.Attributes);
        }

        public IEnumerable<int> ExtractAllOrgUnits(IReadOnlyDictionary<string, DValue> attributes)
        {
            // Direct ids are yielded even when the attribute dictionary is null; only the
            // attribute lookup is skipped in that case.
            foreach (var orgUnit in OrgUnits)
                yield return orgUnit;

            if (OrgUnitAttributes != null)
            {
                if (attributes == null) yield break;
                foreach (var orgUnitAttrName in OrgUnitAttributes)
                {
                    // A name missing from the dictionary, a null value or a value without an int
                    // array adds nothing; ids repeated across sources are not removed.
                    if (attributes.TryGetValue(orgUnitAttrName, out var orgUnitsAttrValue) && orgUnitsAttrValue?.ArrayIntValue != null)
                    {
                        foreach (var orgUnit in orgUnitsAttrValue.ArrayIntValue)
                            yield return orgUnit;
                    }
                }
            }
        }
    }
}

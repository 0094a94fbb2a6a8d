/*
 * Holds static helpers shared by project export and import. On export, attribute values become
 * text under their external names, and annotation text is built from the tree-visible attributes.
 * On import, that text is parsed back into typed values. The file also compares attribute lists,
 * reads annotation containers and sets access attributes. GetCorrectValue and TransformToNAttrType
 * form a pair: dates travel as round-trip "o" text, arrays are joined with ';', and numbers are
 * written in the invariant culture. AttrToImportMask leaves time and user-text attributes out of
 * export and annotation text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using static Welletec.Pilot.Common.Annotations.AnnotationSerializers;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.ProjectImport
{
    public class ExportImportUtils
    {
        /// <summary>
        /// The predicate rejects mat_time and mat_userText attributes. It has a private setter, so
        /// only this class can replace it, and callers read it through the property.
        /// </summary>
        public static Func<INAttribute, bool> AttrToImportMask { get; private set; } = x => x.Type != MAttrType.mat_time && x.Type != MAttrType.mat_userText;

        public static Attributes GetAttributesToExport(INType type, IReadOnlyDictionary<string, object> attributes, AttrsAndTypesMap map)
        {
            // This lazy query is re-run for each Contains call below. Dictionary entries whose key
            // is not an attribute of the type, or whose attribute fails the mask, are dropped.
            var attributesToExportTypes = type.Attributes.Where(t => AttrToImportMask(t)).Select(x => x.Name);
            var attributesToExport = attributes.Where(attr => attributesToExportTypes.Contains(attr.Key)).ToList();

            var attrs = new Attributes() { Attribute = new List<Client.Dialogs.SaveProjectDialog.ExportGostEntities.Attribute>() };
            foreach (var attr in attributesToExport)
            {
                // Null values produce no element at all, so the export holds no entry for them.
                if (attr.Value != null)
                {
                    var attrName = attr.Key;
                    // The external name is used only when the map has an entry for both the type
                    // and the attribute and that entry is not empty; otherwise the internal key is
                    // kept. For example, with a map for "Doc" of {"Code": "DocCode"}, Code = 5
                    // becomes Attribute("DocCode", "5").
                    if (map != null && map.AttributeTypes.TryGetValue(type.Name, out Dictionary<string, string> eTypeAttrs))
                    {
                        eTypeAttrs.TryGetValue(attr.Key, out var eAttr);
                        if (!string.IsNullOrEmpty(eAttr))
                        {
                            attrName = eAttr;
                        }
                    }
                    attrs.Attribute.Add(new Client.Dialogs.SaveProjectDialog.ExportGostEntities.Attribute(attrName, GetCorrectValue(attr.Value, System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
            return attrs;
        }

        public static string GetAnnotationText(IObject obj)
        {
            var attributes = obj.Attributes.ToDictionary(a => a.Key, b => b.Value.Value);
            // Only attributes that pass the mask and are shown in the tree count, taken in the
            // type's own attribute order.
            var attributesToExportTypes = obj.Type.Attributes.Where(t => AttrToImportMask(t) && t.ShowInTree);
            
            var annotationText = string.Empty;

            foreach (var attr in attributesToExportTypes)
            {
                // Skips attributes the object lacks and values that format to empty text, so no
                // blank blocks appear.
                if (!attributes.TryGetValue(attr.Name, out var value) || string.IsNullOrEmpty(GetCorrectValue(value)))
                    continue;
                // Each value is followed by two newlines, so the values are separated by a blank
                // line. The TrimEnd below removes the trailing pair; for example, values "A" and
                // "B" give "A", a blank line, then "B".
                annotationText = annotationText + GetCorrectValue(value) + Environment.NewLine + Environment.NewLine;
            }
            return annotationText.TrimEnd();
        }

        public static List<KeyValuePair<string, DValue>> GetAttributesToImport(XmlNode node, INType type, List<INAttribute> attributesToImportTypes, IImportTypesHelper typeHelper)
        {
            var attrsOfCurrVer = new List<KeyValuePair<string, DValue>>();
            foreach (XmlNode attrNode in node.SelectSingleNode("Attributes")?.ChildNodes)
            {
                // The typeHelper maps the node's external name to the type's attribute. Unknown
                // attributes, and attributes not in attributesToImportTypes, are skipped.
                var attrDType = typeHelper.GetAttrNType(attrNode, type);
                if (attrDType == null || !attributesToImportTypes.Contains(attrDType))
                    continue;
                // An empty or absent Value is skipped, which matches the export side writing
                // nothing for null values.
                var attrVal = XmlAttrReader.TryToGetAttribute(attrNode, AttributeNamesXml.Value, "info.xml", false);
                if (string.IsNullOrEmpty(attrVal))
                    continue;
                // Parse failures for integer, file, date or number types propagate as exceptions
                // from the parse calls and stop the whole import of this node.
                var attrValue = TransformToNAttrType(attrVal, attrDType.Type);
                // The pair is keyed by the internal attribute name, not the external name read
                // from the XML.
                var attr = new KeyValuePair<string, DValue>(attrDType.Name, DValue.GetDValue(attrValue));
                attrsOfCurrVer.Add(attr);
            }
            return attrsOfCurrVer;
        }

        /// <summary>
        /// Returns true when attrs1 holds a pair that attrs2 lacks; pairs found only in attrs2 do
        /// not count. Both lists are sorted in place by the position of their keys in the names
        /// order, so the caller's lists come back reordered.
        /// </summary>
        public static bool CompareAttributes(IEnumerable<INAttribute> attributesToImportTypes, List<KeyValuePair<string, DValue>> attrs1, List<KeyValuePair<string, DValue>> attrs2)
        {
            var comparer = new KeyValuePairComparer<string, DValue>(attributesToImportTypes.Select(x => x.Name));
            attrs1.Sort(comparer);
            attrs2.Sort(comparer);

            return attrs1.Except(attrs2).Any();
        }

        public static List<AnnotationContainer> ReadAnnotationContainers(DAnnotation dAnnotation)
        {
            // Null or empty annotation text gives an empty list. Otherwise the result is null if
            // the deserializer returns anything other than a List<AnnotationContainer>.
            if (string.IsNullOrEmpty(dAnnotation.Annotation))
                return new List<AnnotationContainer>();
            using (var sr = new System.IO.StringReader(dAnnotation.Annotation))
            {
                return AnnotationSerializer.Deserialize(sr) as List<AnnotationContainer>;
            }
        }
        
        /// <summary>
        /// Numbers are written in the given culture (the current one when null); the export passes
        /// the invariant culture, which TransformToNAttrType reads first.
        /// </summary>
        public static string GetCorrectValue(object value, IFormatProvider provider = null)
        {
            if (value is DateTime)
            {
                var date = (DateTime)value;
                // The value is converted to local time and then written in round-trip form, which
                // includes the offset. For example, 10:00 UTC on a UTC+3 machine becomes
                // "...T13:00:00.0000000+03:00". TransformToNAttrType reads this back with
                // RoundtripKind.
                return date.ToLocalTime().ToString("o");
            }
            if (value is string[] array)
                return string.Join(";", array);
            // Null becomes empty text. A null provider makes Convert.ToString use the current
            // culture.
            return value != null ? Convert.ToString(value, provider) : string.Empty;
        }
        
        /// <summary>
        /// Sets every distinct access attribute named by the type to a one-element array holding
        /// position. Remove(0, 1) drops each name's first character, so an entry "_Owners" sets
        /// "Owners", and an empty entry would make Remove throw ArgumentOutOfRangeException.
        /// </summary>
        public static void SetAccessAttributes(INType type, IObjectChangeBuilder changBuilder, int position)
        {
            var attributes = GetAccessAttributeNames(type);
            foreach (var attribute in attributes)
            {
                changBuilder.SetAttribute(attribute.Remove(0, 1), new[] { position });
            }
        }

        /// <summary>
        /// The HashSet keeps a source that several attributes name only once. Attributes whose
        /// source list is null or empty add nothing.
        /// </summary>
        private static HashSet<string> GetAccessAttributeNames(INType type)
        {
            var result = new HashSet<string>();
            foreach (var attr in type.Attributes)
            {
                if (attr.EditableForPositionsSource != null && attr.EditableForPositionsSource.Any())
                {
                    foreach (var act in attr.EditableForPositionsSource)
                    {
                        result.Add(act);
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reverses GetCorrectValue according to the attribute's type. Integer and file values go
        /// through int.Parse, which throws on text that is not an integer. Array text is split on
        /// ';'. Any other type is returned as the raw string.
        /// </summary>
        private static object TransformToNAttrType(string value, MAttrType attrType)
        {
            switch (attrType)
            {
                case MAttrType.Integer:
                    return int.Parse(value);
                case MAttrType.Double:
                    // Exports write numbers in the invariant culture; older exports wrote them in
                    // the exporting machine's culture, which is tried when the invariant form fails.
                    return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var doubleValue) ? doubleValue : double.Parse(value);
                case MAttrType.Decimal:
                    // This uses the same invariant-first fallback as Double. NumberStyles.Float
                    // also accepts exponent forms such as "1.5E3".
                    return decimal.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var decimalValue) ? decimalValue : decimal.Parse(value);
                case MAttrType.mat_file:
                    return int.Parse(value);
                case MAttrType.DateTime:
                    // The round-trip form keeps the written offset and kind. If it does not match,
                    // the text must be the sortable form "yyyy-MM-ddTHH:mm:ss" without fraction or
                    // offset, otherwise ParseExact throws FormatException.
                    if (DateTime.TryParseExact(value, "o",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.RoundtripKind, out var time))
                    {
                        return time;
                    }
                    return DateTime.ParseExact(value, "s", System.Globalization.CultureInfo.InvariantCulture);
                case MAttrType.Array:
                    return value.Split(';');
                default:
                    return value;
            }
        }
    }
}

/*
 * Turns IDS (Information Delivery Specification) XML content into model search conditions.
 * IsValidIDSFile first checks that a file declares the accepted IDS schema version. ParseFacet
 * then takes one Xbim facet and fills a search set builder. ParseXbimValue turns the facet's value
 * constraints into exact, pattern or range values. BuildExpressions crosses property categories,
 * property names and values into expression groups. FillGroups adds each group: one expression
 * goes in directly, several are joined with AND, and several groups are wrapped together in an OR
 * group.
 */
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using ModelProperties = Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xbim.InformationSpecifications;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class BimIdsParser
    {
        /// <summary>
        /// The only schema version IsValidIDSFile accepts, compared without regard to case.
        /// </summary>
        private const string VALID_IDS_VERSION = "1.0";
        /// <summary>
        /// Captures the version path segment between the IDS host path and "ids.xsd"; for a URL
        /// ending in "/IDS/1.0/ids.xsd", group 1 is "1.0".
        /// </summary>
        private static Regex ids_version_regex = new Regex(@"standards.buildingsmart.org/IDS/(.+?)/ids.xsd", RegexOptions.Compiled);
        /// <summary>
        /// Returns true only when a schemaLocation attribute is present and its version segment
        /// equals VALID_IDS_VERSION. On false, version holds either the resource message (no
        /// schemaLocation found) or the version text read from the file. Reader and load exceptions
        /// are not caught here.
        /// </summary>
        public static bool IsValidIDSFile(string fileName, out string version)
        {
            version = Properties.Resources.IdsVersionNotFound;
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                var doc = new XmlDocument();
                doc.Load(reader);
                // The XPath searches the whole document for any attribute whose local name is
                // schemaLocation, whatever its namespace prefix, and takes the first one.
                var schemaUrl = doc.DocumentElement.SelectSingleNode("//@*[local-name()='schemaLocation']")?.Value;
                if (schemaUrl == null)
                    return false;
                // If the URL does not match the pattern, group 1 is still there with an empty
                // value, so the comparison below fails and the method returns false.
                var version_array = ids_version_regex.Match(schemaUrl).Groups;
                var fileVersion = version_array[1].Value;
                if (!fileVersion.Equals(VALID_IDS_VERSION, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    version = fileVersion;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Dispatches on the concrete facet type and adds that facet's conditions to
        /// modelSearchSetBuilder. Facet types not handled here add nothing. Each BuildExpressions
        /// call adds its own entry to the builder.
        /// </summary>
        public static void ParseFacet(IFacet applicability, RequirementCardinalityOptions options, IModelSearchSetBuilder modelSearchSetBuilder)
        {
            PropertyDataType pSetDataType;
            if (applicability is IfcTypeFacet ifcTypeApplicability)
            {
                //Parse IfcTypeFacet
                var classValues = ParseXbimValue(ifcTypeApplicability.IfcType, out pSetDataType);
                // Type facet: class names are matched against the Type property in the common
                // properties category, always as strings.
                var predefinedTypeValues = ParseXbimValue(ifcTypeApplicability.PredefinedType, out pSetDataType);
                BuildExpressions(modelSearchSetBuilder, new List<string> { PropertyNames.CommonPropertiesCategory }, new List<string> { PropertyNames.Type }, classValues, PropertyDataType.String);
                // Without a predefined type constraint, only the class condition is added.
                if (!predefinedTypeValues.Any())
                    return;
                var predefinedTypeValuesStr = predefinedTypeValues.OfType<IBimIdsSingeValue>().Select(x => x.Value.ToString()).ToList();
                // A predefined type may be stored either as PredefinedType or as ObjectType in
                // Pset_ElementInformation. Both names are tried, and the resulting groups are
                // ORed.
                BuildExpressions(modelSearchSetBuilder, new List<string> { "Pset_ElementInformation" }, new List<string> { "PredefinedType", "ObjectType" }, predefinedTypeValues, PropertyDataType.String);
            }
            else if (applicability is IfcPropertyFacet propertyApplicability)
            {
                //Parse IfcPropertyFacet
                var setNameValues = ParseXbimValue(propertyApplicability.PropertySetName, out pSetDataType);
                var propertyNameValues = ParseXbimValue(propertyApplicability.PropertyName, out pSetDataType);
                // The property's search type comes from the facet's IFC data type name, not from
                // the value constraint's base type.
                var propertyDataType = GetTypeFromDataType(propertyApplicability.DataType);
                var propertyValues = ParseXbimValue(propertyApplicability.PropertyValue, out pSetDataType);
                // Only values that carry a single Value become names. These strings are used as
                // exact property set and property names, not as patterns.
                var setNameValuesList = setNameValues.OfType<IBimIdsSingeValue>().Select(x => x.Value.ToString()).ToList();
                var propertyNameValuesList = propertyNameValues.OfType<IBimIdsSingeValue>().Select(x => x.Value.ToString()).ToList();
                BuildExpressions(modelSearchSetBuilder, setNameValuesList, propertyNameValuesList, propertyValues, propertyDataType);
            }
            else if (applicability is AttributeFacet attributeApplicability)
            {
                //Parse Attribute
                var attributeNameValues = ParseXbimValue(attributeApplicability.AttributeName, out pSetDataType);
                // For attributes, the search type comes from the attribute value constraint's base
                // type.
                var attributeValues = ParseXbimValue(attributeApplicability.AttributeValue, out var valueDataType);
                var attributeNameValuesList = attributeNameValues.OfType<IBimIdsSingeValue>().Select(x => x.Value.ToString()).ToList();
                // A single null category makes BuildExpressions look up each attribute name with
                // no property set.
                BuildExpressions(modelSearchSetBuilder, new List<string> { null }, attributeNameValuesList, attributeValues, valueDataType);
            }
            else if (applicability is MaterialFacet materialApplicability)
            {
                //Parse MaterialFacet
                var valueValues = ParseXbimValue(materialApplicability.Value, out pSetDataType);
                var valueValuesList = valueValues.OfType<IBimIdsSingeValue>().Select(x => x.Value.ToString()).ToList();
                // Material values become property names with no values, so each one only produces
                // a "Defined" check for a property of that name.
                BuildExpressions(modelSearchSetBuilder, new List<string> { null }, valueValuesList, new List<IBimIdsValue>(), PropertyDataType.String);
            }
        }
        /// <summary>
        /// Builds one group for every category, name and value combination. With 2 names and 3
        /// exact values in one category, it makes 6 single-expression groups under one OR group. An
        /// empty values list gives one "Defined" group per name. An empty categories or names list
        /// adds nothing at all.
        /// </summary>
        private static void BuildExpressions(IModelSearchSetBuilder modelSearchSetBuilder, List<string> categories, List<string> names, List<IBimIdsValue> values, PropertyDataType type)
        {
            List<List<IModelSearchExpression>> groups = new List<List<IModelSearchExpression>>();
            foreach (var category in categories)
            {
                foreach (var name in names)
                {
                    if (!values.Any())
                    {
                        var expression = BuildTextExpressionCore(name, category, null, type);
                        if (expression != null)
                            groups.Add(new List<IModelSearchExpression> { expression });
                    }
                    else
                    {
                        foreach (var value in values)
                        {
                            if (value is IBimIdsSingeValue bimSingleValue)
                            {
                                var stringValue = bimSingleValue.Value.ToString();
                                // Exact values become an equality test. Every other single value,
                                // such as a pattern, becomes a regular expression match.
                                var expression = value is BimIdsExact equalsValue ? BuildTextExpressionCore(name, category, stringValue, type) : BuildRegexExpressionCore(name, category, stringValue, type);
                                if (expression != null)
                                    groups.Add(new List<IModelSearchExpression> { expression });
                            }
                            else if (value is BimIdsRange bimRange)
                            {
                                // A range gives a group with up to two bound expressions, which
                                // FillGroups joins with AND. For a non-numeric type the group is
                                // empty and FillGroups skips it.
                                var rangeExpressions = BuildRangeExpressionCore(name, category, bimRange, type);
                                groups.Add(rangeExpressions);
                            }
                        }
                    }
                }
            }
            // A single group goes straight into the set without an OR wrapper.
            if (groups.Count == 1)
            {
                var group = groups.First();
                FillGroups(modelSearchSetBuilder, group);
            }
            else if (groups.Any())
            {
                var orGroup = modelSearchSetBuilder.NewGroup(SearchSetLogicalOperator.Or);
                foreach (var group in groups)
                {
                    FillGroups(orGroup, group);
                }
            }
        }

        /// <summary>
        /// Adds one group under an existing group builder, such as the OR group. A one-expression
        /// group is added as is, several are nested in an AND group, and an empty group adds
        /// nothing.
        /// </summary>
        private static void FillGroups(IModelSearchGroupBuilder mainGroupBuilder, List<IModelSearchExpression> group)
        {
            if (group.Count == 1)
            {
                var expressionBuilder = ModelSearchExpressionsBuilder.CreateBuilder();
                expressionBuilder.AddExpression(group.First());
                mainGroupBuilder.AddExpressions(expressionBuilder);
            }
            else if (group.Any())
            {
                var expGroup = mainGroupBuilder.NewGroup(SearchSetLogicalOperator.And);
                foreach (var expression in group)
                {
                    var expressionBuilder = ModelSearchExpressionsBuilder.CreateBuilder();
                    expressionBuilder.AddExpression(expression);
                    expGroup.AddExpressions(expressionBuilder);
                }
            }
        }
        /// <summary>
        /// Same rules as the overload above, but adds to the search set itself. It is used when
        /// BuildExpressions produced exactly one group.
        /// </summary>
        private static void FillGroups(IModelSearchSetBuilder modelSearchSetBuilder, List<IModelSearchExpression> group)
        {
            if (group.Count == 1)
            {
                var expressionBuilder = ModelSearchExpressionsBuilder.CreateBuilder();
                expressionBuilder.AddExpression(group.First());
                modelSearchSetBuilder.AddExpressions(expressionBuilder);
            }
            else if (group.Any())
            {
                var expGroup = modelSearchSetBuilder.NewGroup(SearchSetLogicalOperator.And);
                foreach (var expression in group)
                {
                    var expressionBuilder = ModelSearchExpressionsBuilder.CreateBuilder();
                    expressionBuilder.AddExpression(expression);
                    expGroup.AddExpressions(expressionBuilder);
                }
            }
        }
        /// <summary>
        /// A null value means "the property exists" (Defined) rather than a comparison.
        /// BuildExpressions passes null when no values are constrained.
        /// </summary>
        private static IModelSearchExpression BuildTextExpressionCore(string name, string category, string value, PropertyDataType type)
        {
            if (value != null)
                return ModelProperties.Property.WithName(name, category, type).EqualTo(value);
            return ModelProperties.Property.WithName(name, category, type).Defined();
        }
        /// <summary>
        /// The value is handed over unchanged as the regular expression. A null value falls back to
        /// a Defined check, as in the text builder.
        /// </summary>
        private static IModelSearchExpression BuildRegexExpressionCore(string name, string category, string value, PropertyDataType type)
        {
            if (value != null)
                return ModelProperties.Property.WithName(name, category, type).Regexp(value);
            return ModelProperties.Property.WithName(name, category, type).Defined();
        }
        /// <summary>
        /// Returns the upper bound first and the lower bound second. Only Integer (parsed as long)
        /// and Real (parsed as double) produce bounds; any other type gives an empty list. For
        /// example, min 2 inclusive and max 10 exclusive on Integer gives LessThan(10) and
        /// GreaterThanOrEqual(2).
        /// </summary>
        private static List<IModelSearchExpression> BuildRangeExpressionCore(string name, string category, BimIdsRange value, PropertyDataType type)
        {
            var result = new List<IModelSearchExpression>();
            if (value.MaxValue != null)
            {
                if (type == PropertyDataType.Integer)
                {
                    var maxValue = GetSingleValue<long>(value.MaxValue);
                    var expression = value.MaxType == BimIdsRange.RangeType.Inclusive ? ModelProperties.Property.WithName(name, category, type).LessThanOrEqual(maxValue) : ModelProperties.Property.WithName(name, category, type).LessThan(maxValue);
                    result.Add(expression);
                }
                else if (type == PropertyDataType.Real)
                {
                    var maxValue = GetSingleValue<double>(value.MaxValue);
                    var expression = value.MaxType == BimIdsRange.RangeType.Inclusive ? ModelProperties.Property.WithName(name, category, type).LessThanOrEqual(maxValue) : ModelProperties.Property.WithName(name, category, type).LessThan(maxValue);
                    result.Add(expression);
                }
            }
            if (value.MinValue != null)
            {
                if (type == PropertyDataType.Integer)
                {
                    var minValue = GetSingleValue<long>(value.MinValue);
                    var expression = value.MinType == BimIdsRange.RangeType.Inclusive ? ModelProperties.Property.WithName(name, category, type).GreaterThanOrEqual(minValue) : ModelProperties.Property.WithName(name, category, type).GreaterThan(minValue);
                    result.Add(expression);
                }
                else if (type == PropertyDataType.Real)
                {
                    var minValue = GetSingleValue<double>(value.MinValue);
                    var expression = value.MinType == BimIdsRange.RangeType.Inclusive ? ModelProperties.Property.WithName(name, category, type).GreaterThanOrEqual(minValue) : ModelProperties.Property.WithName(name, category, type).GreaterThan(minValue);
                    result.Add(expression);
                }
            }
            return result;
        }
        private static T GetSingleValue<T>(IBimIdsSingeValue value) where T : IComparable
        {
            // Convert.ChangeType parses the bound with the invariant culture and throws when the
            // text is not a number of type T, for example "2.5" as long.
            return (T)Convert.ChangeType(value.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Maps an Xbim base type to a search type. Duration is treated as Integer and Decimal as
        /// String. Unlisted types fall back to String.
        /// </summary>
        private static PropertyDataType GetTypeFromRestriction(NetTypeName netTypeName)
        {
            switch (netTypeName)
            {
                case NetTypeName.Boolean:
                    return PropertyDataType.Bool;
                case NetTypeName.Integer:
                    return PropertyDataType.Integer;
                case NetTypeName.Floating:
                case NetTypeName.Double:
                    return PropertyDataType.Real;
                case NetTypeName.Date:
                case NetTypeName.DateTime:
                case NetTypeName.Time:
                    return PropertyDataType.DateTime;
                case NetTypeName.Duration:
                    return PropertyDataType.Integer;
                case NetTypeName.String:
                case NetTypeName.Decimal:
                case NetTypeName.Uri:
                    return PropertyDataType.String;
                default:
                    return PropertyDataType.String;
            }
        }
        /// <summary>
        /// The switch is case-sensitive and expects upper-case IFC names: "IFCINTEGER" maps to
        /// Integer, but "IfcInteger" falls to String. IFCDURATION maps to String here, unlike
        /// Duration in GetTypeFromRestriction. Count, area, length and volume measures all map to
        /// Real.
        /// </summary>
        private static PropertyDataType GetTypeFromDataType(string pSetDataType)
        {
            switch (pSetDataType)
            {
                case "IFCLABEL":
                case "IFCIDENTIFIER":
                case "IFCTEXT":
                case "IFCDURATION":
                    return PropertyDataType.String;
                case "IFCBOOLEAN":
                    return PropertyDataType.Bool;
                case "IFCINTEGER":
                    return PropertyDataType.Integer;
                case "IFCCOUNTMEASURE":
                case "IFCAREAMEASURE":
                case "IFCLENGTHMEASURE":
                case "IFCVOLUMEMEASURE":
                    return PropertyDataType.Real;
                case "IFCDATE":
                    return PropertyDataType.DateTime;
                default:
                    return PropertyDataType.String;
            }
        }
        /// <summary>
        /// A missing constraint or missing accepted values gives an empty list with type String,
        /// which callers treat as "no value restriction". Otherwise type follows the constraint's
        /// base type. Exact values are stored as text; range bounds keep their raw objects wrapped
        /// in BimIdsExact, along with inclusive or exclusive flags. Accepted value kinds other than
        /// exact, range and pattern are skipped.
        /// </summary>
        public static List<IBimIdsValue> ParseXbimValue(ValueConstraint valueConstraint, out PropertyDataType type)
        {
            List<IBimIdsValue> values = new List<IBimIdsValue>();
            type = PropertyDataType.String;
            if (valueConstraint == null || valueConstraint.AcceptedValues == null)
                return values;
            type = GetTypeFromRestriction(valueConstraint.BaseType);
            foreach (var accepted in valueConstraint.AcceptedValues)
            {
                if (accepted is ExactConstraint exactValue)
                {
                    values.Add(new BimIdsExact { Value = exactValue.Value.ToString() });
                }
                else if (accepted is RangeConstraint rangeValue)
                {
                    // A missing bound stays null, so BuildRangeExpressionCore emits no expression
                    // for that side.
                    values.Add(new BimIdsRange { MinValue = rangeValue.MinValue != null ? new BimIdsExact() { Value = rangeValue.MinValue } : null, MaxValue = rangeValue.MaxValue != null ? new BimIdsExact() { Value = rangeValue.MaxValue } : null, MinType = rangeValue.MinInclusive ? BimIdsRange.RangeType.Inclusive : BimIdsRange.RangeType.Exclusive, MaxType = rangeValue.MaxInclusive ? BimIdsRange.RangeType.Inclusive : BimIdsRange.RangeType.Exclusive });
                }
                else if (accepted is PatternConstraint patternValue)
                {
                    values.Add(new BimIdsPattern { Value = patternValue.Pattern });
                }
            }
            return values;
        }
    }
    /// <summary>
    /// A value that carries one object, used for exact values, pattern values and range bounds.
    /// Callers read it through Value.ToString() or convert it for range comparisons.
    /// </summary>
    public interface IBimIdsSingeValue : IBimIdsValue
    {
        object Value { get; set; }
    }
}

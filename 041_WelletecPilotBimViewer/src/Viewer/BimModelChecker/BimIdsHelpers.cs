/*
 * Builds short readable descriptions of Xbim information-specification facets and value
 * constraints from the localized format strings in Resources. GetDescription picks a format by
 * facet kind. It fills that format with text from the ValueConstraint overload of
 * GetShortDescription, which joins the text that the IValueConstraintComponent overload produces
 * for each accepted value. Missing names and values fall back to Resources.AnyDescription, and
 * facet or component kinds that are not handled produce an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.BimViewer.Properties;
using Xbim.InformationSpecifications;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public static class BimIdsHelpers
    {
        public static string GetShortDescription(this IValueConstraintComponent valueConstraint)
        {
            // Stays empty for StructureConstraint and for any component type not matched below.
            var description = string.Empty;
            switch (valueConstraint)
            {
                case ExactConstraint exactConstraint:
                    description = exactConstraint.Value;
                    break;

                case PatternConstraint patternConstraint:
                    description = string.Format(Resources.PatternDescription, patternConstraint.Pattern);
                    break;

                case RangeConstraint rangeConstraint:
                    var rangeParts = new List<string>();
                    if (!string.IsNullOrEmpty(rangeConstraint.MinValue))
                    {
                        // A bound is added only when its text is non-empty. For example, min "2"
                        // inclusive and max "5" exclusive give " >= 2" and " < 5", which are
                        // joined with Resources.AndDescription. A range with no bounds at all
                        // joins to an empty string.
                        rangeParts.Add(rangeConstraint.MinInclusive ? " >= " + rangeConstraint.MinValue : " > " + rangeConstraint.MinValue);
                    }

                    if (!string.IsNullOrEmpty(rangeConstraint.MaxValue))
                    {
                        rangeParts.Add(rangeConstraint.MaxInclusive ? " <= " + rangeConstraint.MaxValue : " < " + rangeConstraint.MaxValue);
                    }

                    description = string.Join(Resources.AndDescription, rangeParts.ToArray());
                    break;

                case StructureConstraint structureConstraint:
                    break;
            }

            return description;
        }

        public static string GetShortDescription(this ValueConstraint valueConstraint)
        {
            // A null or empty AcceptedValues list means any value is accepted, so the generic
            // any-text is returned. Otherwise the parts are joined with
            // Resources.AnySepDescription.
            if (valueConstraint.AcceptedValues != null &&
                valueConstraint.AcceptedValues.Any())
            {
                return string.Join(Resources.AnySepDescription,
                    valueConstraint.AcceptedValues.Select(x => x.GetShortDescription()).ToArray());
            }

            return Resources.AnyDescription;
        }

        public static string GetDescription(this IFacet facet)
        {
            var description = string.Empty;
            switch (facet)
            {
                case AttributeFacet attributeFacet:
                    // When AttributeValue is null, only the attribute name is described, using the
                    // format that says the attribute is defined.
                    description = attributeFacet.AttributeValue != null
                        ? string.Format(Resources.AttributeDescription, attributeFacet.AttributeName?.GetShortDescription() ?? Resources.AnyDescription, attributeFacet.AttributeValue?.GetShortDescription() ?? Resources.AnyDescription)
                        : string.Format(Resources.AttributeDefinedDescription, attributeFacet.AttributeName?.GetShortDescription() ?? Resources.AnyDescription);
                    break;

                case IfcPropertyFacet propertyFacet:
                    if (propertyFacet.PropertyValue == null)
                    {
                        // The data type phrase is added only when the facet names a data type.
                        // Otherwise haveType is empty, so the format gets an empty slot.
                        var dataTypeAny = MeasureLabel(propertyFacet);
                        var haveType = string.IsNullOrEmpty(dataTypeAny) ? string.Empty : string.Format(Resources.PropertyHaveTypeDescription, dataTypeAny);
                        description = string.Format(Resources.PropertyDescription, propertyFacet.PropertyName?.GetShortDescription() ?? Resources.AnyDescription, propertyFacet.PropertySetName?.GetShortDescription() ?? Resources.AnyDescription, haveType);
                    }
                    else
                    {
                        var dataType = MeasureLabel(propertyFacet);
                        var type = string.IsNullOrEmpty(dataType) ? string.Empty : string.Format(Resources.ProperTypeDescription, dataType);
                        description = string.Format(Resources.PropertyFullDescription, propertyFacet.PropertyName?.GetShortDescription() ?? Resources.AnyDescription,
                            propertyFacet.PropertySetName?.GetShortDescription() ?? Resources.AnyDescription, propertyFacet.PropertyValue?.GetShortDescription() ?? Resources.AnyDescription, type);
                    }
                    break;

                case IfcTypeFacet typeFacet:
                    // IsNullOrEmpty is used here instead of a plain null check, so a constraint
                    // whose single exact value is empty text also reads as any.
                    var predefined = IsNullOrEmpty(typeFacet.PredefinedType) ? Resources.AnyDescription : typeFacet.PredefinedType.GetShortDescription();
                    var ifcType = IsNullOrEmpty(typeFacet.IfcType) ? Resources.AnyDescription : typeFacet.IfcType.GetShortDescription();
                    description = string.Format(Resources.TypeDescription, ifcType, predefined);
                    break;

                case MaterialFacet materialFacet:
                    description = string.Format(Resources.MaterialDescription, materialFacet.Value?.GetShortDescription() ?? Resources.AnyDescription);
                    break;
                // Classification and part-of facets leave the description empty.
                case IfcClassificationFacet classificationFacet:
                    break;
                case PartOfFacet partOfFacet:
                    break;
            }
            return description;
        }

        private static string MeasureLabel(IfcPropertyFacet propertyFacet)
        {
            // The trailing space lets the label sit directly before the next word of the format
            // string.
            return string.IsNullOrWhiteSpace(propertyFacet.DataType) ? "" : $"{propertyFacet.DataType} ";
        }

        public static bool IsNullOrEmpty(ValueConstraint evaluatingConstraint)
        {
            // A null constraint counts as empty.
            if (evaluatingConstraint == null)
            {
                return true;
            }

            // Besides IsEmpty, a constraint that holds just one exact value with empty text is
            // also treated as empty, which is what lets type facets fall back to the any-text.
            return evaluatingConstraint.IsEmpty() || (evaluatingConstraint.IsSingleExact(out object value) && string.IsNullOrEmpty(value.ToString()));
        }
    }
}

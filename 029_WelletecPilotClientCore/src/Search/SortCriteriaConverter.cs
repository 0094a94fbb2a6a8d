/*
 * Converts a sort criterion into the DSortDefinition used by search. The created, modified and
 * state-date sources map to fixed object field names with default comparison. Attribute sources
 * build the field name with LucineFieldNameMapper from the criterion's field name and its type
 * translated to MAttrType, then take the comparer from the same type. The criterion's Ascending
 * flag is copied through in every case, and a source without a case throws.
 */
using System;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.Search
{
    public static class SortCriteriaConverter
    {
        /// <summary>
        /// Because this is an extension method, callers write criterion.ToSortDefinition(); each
        /// call returns a new DSortDefinition.
        /// </summary>
        public static DSortDefinition ToSortDefinition(this SortCriterion criterion)
        {
            // The three fixed sources ignore the criterion's FieldName and SortFieldType. For
            // example, DateModified with Ascending false gives "DObject.ModifiedDate", Default
            // comparer and Ascending false.
            switch (criterion.SortFieldSource)
            {
                case SortFieldSource.DateCreated:
                    return new DSortDefinition
                    {
                        FieldName = "DObject.Created",
                        ComparerType = ComparerType.Default,
                        Ascending = criterion.Ascending
                    };
                case SortFieldSource.DateModified:
                    return new DSortDefinition
                    {
                        FieldName = "DObject.ModifiedDate",
                        ComparerType = ComparerType.Default,
                        Ascending = criterion.Ascending
                    };
                case SortFieldSource.ObjectStateLifeTime:
                    return new DSortDefinition
                    {
                        FieldName = "DObject.State.Date",
                        ComparerType = ComparerType.Default,
                        Ascending = criterion.Ascending
                    };
                case SortFieldSource.Attribute:
                    // A new mapper is made on every attribute sort. ToAttrType is evaluated as an
                    // argument before the mapper call, so an unmapped SortFieldType throws
                    // ArgumentOutOfRangeException and no definition is built.
                    var mapper = new LucineFieldNameMapper();
                    var attrName = mapper.ToLuceneFieldName(criterion.FieldName, ToAttrType(criterion.SortFieldType));
                    return new DSortDefinition
                    {
                        FieldName = attrName,
                        ComparerType = GetComparerType(criterion.SortFieldType),
                        Ascending = criterion.Ascending
                    };
                default:
                    // Any other SortFieldSource value ends here, with the enum value's name as the
                    // exception message.
                    throw new NotSupportedException(criterion.SortFieldSource.ToString());
            }
        }

        /// <summary>
        /// Integer gets numeric comparison and user state gets comparison by state title. All other types,
        /// including Double and DateTime, fall back to standard comparison.
        /// </summary>
        private static ComparerType GetComparerType(SortFieldType type)
        {
            switch (type)
            {
                case SortFieldType.Integer:
                    return ComparerType.NumericSorting;
                case SortFieldType.UserState:
                    return ComparerType.UserStateTitle;
                default:
                    return ComparerType.Default;
            }
        }

        /// <summary>
        /// Every SortFieldType that can reach an attribute sort needs a case here, or sorting on it
        /// throws. OrgUnit maps to MAttrType.OrgUnit.
        /// </summary>
        private static MAttrType ToAttrType(SortFieldType type)
        {
            switch (type)
            {
                case SortFieldType.Boolean:
                    return MAttrType.Boolean;
                case SortFieldType.DateTime:
                    return MAttrType.DateTime;
                case SortFieldType.Double:
                    return MAttrType.Double;
                case SortFieldType.File:
                    return MAttrType.attFile;
                case SortFieldType.Integer:
                    return MAttrType.Integer;
                case SortFieldType.OrgUnit:
                    return MAttrType.OrgUnit;
                case SortFieldType.String:
                    return MAttrType.String;
                case SortFieldType.UserState:
                    return MAttrType.UserState;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}

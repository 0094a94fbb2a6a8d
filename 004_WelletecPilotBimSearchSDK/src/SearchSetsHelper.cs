/*
 * Static rules for building search sets. One table records which property data types each
 * comparison operator accepts, and that table is queried per field type. Other helpers decide
 * whether a group tree holds any expression, whether a field gets special handling, and whether an
 * operator needs no comparison value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK
{
    public static class SearchSetsHelper 
    {
        /// <summary>
        /// Unlike KnownTypes, this includes Unknown, so only the operators mapped to it apply to
        /// fields whose type could not be determined.
        /// </summary>
        public static readonly PropertyDataType[] AllTypes =
        {
            PropertyDataType.String,
            PropertyDataType.Guid,
            PropertyDataType.Boolean,
            PropertyDataType.Long,
            PropertyDataType.Double,
            PropertyDataType.DateTime,
            PropertyDataType.Unknown
        };
        
        public static readonly PropertyDataType[] TextTypes =
        {
            PropertyDataType.String,
        };

        public static readonly PropertyDataType[] KnownTypes =
        {
            PropertyDataType.String,
            PropertyDataType.Guid,
            PropertyDataType.Boolean,
            PropertyDataType.Long,
            PropertyDataType.Double,
            PropertyDataType.DateTime
        };

        public static readonly PropertyDataType[] ComputableTypes =
        {
            PropertyDataType.Long,
            PropertyDataType.Double,
            PropertyDataType.DateTime
        };

        /// <summary>
        /// Order and equality operators are limited to comparable types, and the text-matching
        /// operators to String. The defined/empty checks accept every type, Unknown included.
        /// </summary>
        public static readonly Dictionary<SearchSetEqualityOperator, PropertyDataType[]> AllowedDataTypesByEqualityOperators =
            new Dictionary<SearchSetEqualityOperator, PropertyDataType[]>()
            {
                { SearchSetEqualityOperator.Equal, KnownTypes },
                { SearchSetEqualityOperator.NotEqual, KnownTypes },
                { SearchSetEqualityOperator.LessOrEqual, ComputableTypes },
                { SearchSetEqualityOperator.GreaterOrEqual, ComputableTypes },
                { SearchSetEqualityOperator.Less, ComputableTypes },
                { SearchSetEqualityOperator.Greater, ComputableTypes },
                { SearchSetEqualityOperator.Contains, TextTypes },
                { SearchSetEqualityOperator.NotContains, TextTypes },
                { SearchSetEqualityOperator.Wildcard, TextTypes },
                { SearchSetEqualityOperator.Defined, AllTypes },
                { SearchSetEqualityOperator.NotDefined, AllTypes },
                { SearchSetEqualityOperator.Regexp, TextTypes },
                { SearchSetEqualityOperator.Empty, AllTypes },
                { SearchSetEqualityOperator.NotEmpty, AllTypes },
            };

        /// <summary>
        /// Scans the whole table and returns each operator whose type list contains fieldType, in
        /// the dictionary's enumeration order. For example, Long yields the six equality and order
        /// operators plus Defined, NotDefined, Empty and NotEmpty. Unknown yields only those last
        /// four.
        /// </summary>
        public static List<SearchSetEqualityOperator> GetAllowedOperatorsForFieldType(PropertyDataType fieldType)
        {
            var operationsList = new List<SearchSetEqualityOperator>();

            foreach (var operationsByTypes in AllowedDataTypesByEqualityOperators)
            {
                if(operationsByTypes.Value.Contains(fieldType))
                    operationsList.Add(operationsByTypes.Key);
            }

            return operationsList;
        }

        /// <summary>
        /// Recursive check that is true when no Expression item exists at any depth. A null or
        /// empty Items list counts as empty. A group whose only child is an empty subgroup is also
        /// empty, and a null group throws.
        /// </summary>
        public static bool IsEmptySearchSetGroup(SearchSetGroupState group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));

            if (group.Items == null || !group.Items.Any())
                return true;

            if (group.Items.Any(x => x.ItemType == SearchSetItemType.Expression))
                return false;

            // The cast relies on every Group-typed item being a SearchSetGroupState, which is what
            // SearchSetStateItemConverter creates for that item type.
            return !group.Items.Where(x => x.ItemType == SearchSetItemType.Group).ToArray().Any(x => !IsEmptySearchSetGroup((SearchSetGroupState)x));
        }

        /// <summary>
        /// Same recursion and results as IsEmptySearchSetGroup.
        /// </summary>
        public static bool IsEmptySearchSetGroupState(SearchSetGroupState groupState)
        {
            if (groupState == null)
                throw new ArgumentNullException(nameof(groupState));

            if (groupState.Items == null || !groupState.Items.Any())
                return true;

            if (groupState.Items.Any(x => x.ItemType == SearchSetItemType.Expression))
                return false;

            return !groupState.Items.Where(x => x.ItemType == SearchSetItemType.Group).ToArray().Any(x => !IsEmptySearchSetGroupState((SearchSetGroupState)x));
        }

        /// <summary>
        /// Case-insensitive match against PropertyNames.PartOf, so "partof" returns true. Null or
        /// whitespace returns false.
        /// </summary>
        public static bool IsSpecialField(string fieldName)
        {
            return !string.IsNullOrWhiteSpace(fieldName) && fieldName.Equals(PropertyNames.PartOf, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// These four operators test only the presence or emptiness of a property and take no value
        /// to compare against.
        /// </summary>
        public static bool IsUnaryOperator(SearchSetEqualityOperator comparisonOperator)
        {
            return comparisonOperator == SearchSetEqualityOperator.Defined ||
                   comparisonOperator == SearchSetEqualityOperator.NotDefined ||
                   comparisonOperator == SearchSetEqualityOperator.Empty ||
                   comparisonOperator == SearchSetEqualityOperator.NotEmpty;
        }
    }
}

/*
 * Validates and deserializes search-set data. IsSearchSetValid rejects a set whose criteria,
 * collision-journal references and search-set references are all empty. It then requires every
 * expression in the criteria tree to be valid and every reference to hold a non-empty Guid. The
 * two deserializers turn null or empty JSON text into empty arrays and otherwise parse a JSON
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public static class SearchSetsUtils
    {
        /// <summary>
        /// A single shared serializer instance, used by SearchSetStateProvider to parse the search
        /// request JSON.
        /// </summary>
        public static readonly ISearchSetSerializer SearchSetSerializer = new SearchSetSerializer();
        
        public static bool IsSearchSetValid(this SearchSetStateEx searchSetStateEx)
        {
            // The set is empty only when all three parts are empty. Example: no criteria plus one
            // search-set reference passes this test and goes on to the validity checks.
            if (!searchSetStateEx.SearchSetState.RootGroup.Items.Any() &&
                !searchSetStateEx.CollisionJournalReferencesState.Any() &&
                !searchSetStateEx.SearchSetReferencesState.Any())
            {
                return false;
            }
            
            return searchSetStateEx.SearchSetState.RootGroup.IsValid() &&
                   searchSetStateEx.CollisionJournalReferencesState.All(s => s.IsValid()) &&
                   searchSetStateEx.SearchSetReferencesState.All(s => s.IsValid());
        }

        public static IReadOnlyList<CollisionSearchSetExpressionState> DeserializeCollisionJournals(string selectionRequest)
        {
            return string.IsNullOrEmpty(selectionRequest) ? 
                System.Array.Empty<CollisionSearchSetExpressionState>() :
                JsonConvert.DeserializeObject<CollisionSearchSetExpressionState[]>(selectionRequest);
        }
        
        public static IReadOnlyList<SearchSetReferenceExpressionState> DeserializeSearchSetReferences(string searchSetRefs)
        {
            return string.IsNullOrEmpty(searchSetRefs) ? 
                System.Array.Empty<SearchSetReferenceExpressionState>() :
                JsonConvert.DeserializeObject<SearchSetReferenceExpressionState[]>(searchSetRefs);
        }

        /// <summary>
        /// Walks the criteria tree recursively, and an empty group counts as valid. Example: a
        /// group holding one expression and one nested empty group is valid if that expression is
        /// valid. An item of any other type throws instead of returning false.
        /// </summary>
        private static bool IsValid(this SearchSetGroupState expressionGroupState)
        {
            return !expressionGroupState.Items.Any() || 
                   expressionGroupState.Items.All(e =>
                   {
                       switch (e)
                       {
                           case SearchSetExpressionState expressionState: return expressionState.IsValid();
                           case SearchSetGroupState expressionGroup: return expressionGroup.IsValid();
                       }
                       
                       throw new System.InvalidOperationException("Unknown expression type");
                   });
        }

        /// <summary>
        /// An expression needs a field, and it needs a value unless its operator is unary.
        /// </summary>
        private static bool IsValid(this SearchSetExpressionState expressionState)
        {
            return expressionState.Field != null &&
                   (SearchSetsHelper.IsUnaryOperator(expressionState.EqualityOperator) || !(expressionState.Value is null));
        }

        private static bool IsValid(this CollisionSearchSetExpressionState collisionJournalSearchSet)
        {
            return collisionJournalSearchSet.Value != System.Guid.Empty;
        }
        
        private static bool IsValid(this SearchSetReferenceExpressionState searchSetReference)
        {
            return searchSetReference.Value != System.Guid.Empty;
        }
    }
}

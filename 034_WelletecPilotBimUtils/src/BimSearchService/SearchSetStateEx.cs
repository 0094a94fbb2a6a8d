/*
 * Bundles one search set's id with its parsed criteria and two reference lists: the collision
 * journals it uses and the other search sets it refers to. All properties are get-only. The
 * reference solver walks SearchSetReferencesState. The validity check needs at least one of the
 * criteria or the two lists to be non-empty.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public class SearchSetStateEx
    {
        public SearchSetStateEx(
            Guid id,
            SearchSetState searchSetState,
            IReadOnlyList<CollisionSearchSetExpressionState> collisionJournalReferencesState,
            IReadOnlyList<SearchSetReferenceExpressionState> searchSetReferencesState)
        {
            Id = id;
            SearchSetState = searchSetState;
            CollisionJournalReferencesState = collisionJournalReferencesState;
            SearchSetReferencesState = searchSetReferencesState;
        }

        public Guid Id { get; }
        public SearchSetState SearchSetState { get; }
        public IReadOnlyList<CollisionSearchSetExpressionState> CollisionJournalReferencesState { get; }
        public IReadOnlyList<SearchSetReferenceExpressionState> SearchSetReferencesState { get; }
    }
}

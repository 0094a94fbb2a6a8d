/*
 * JSON-mapped collision condition of a search set. SearchSetExecutor passes its Value to the
 * collision search service and combines the returned elements with the set's other results.
 */
using System;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService
{
    [JsonObject]
    public class CollisionSearchSetExpressionState
    {
        [JsonProperty("equality_operator")]
        public SearchSetEqualityOperator EqualityOperator { get; set; }

        [JsonProperty("value")]
        public Guid Value { get; set; }

        [JsonProperty("sequence_number")]
        public int SequenceNumber { get; set; }
    }
}

/*
 * JSON-mapped reference from one search set to another by Id, with a display name used in error
 * messages. ToString gives text such as "Walls"_ID:[ followed by the Guid and ].
 */
using System;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    [JsonObject]
    public class SearchSetReferenceExpressionState
    {
        [JsonProperty("value")]
        public Guid Value { get; set; }

        [JsonProperty("display_name")]
        public string Name { get; set; }

        [JsonProperty("sequence_number")]
        public int SequenceNumber { get; set; }

        public override string ToString()
        {
            return $"\"{Name}\"_ID:[{Value}]";
        }
    }
}

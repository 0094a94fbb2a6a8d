/*
 * JSON shape of a group of search items joined by one logical operator. Groups may nest.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    [JsonObject]
    public class SearchSetGroupState : SearchSetStateItem
    {
        /// <summary>
        /// This defaults to an empty list, but an explicit JSON null can still set it to null,
        /// which the emptiness helpers handle.
        /// </summary>
        [JsonProperty("items")]
        public List<SearchSetStateItem> Items { get; set; } = new List<SearchSetStateItem>();

        public SearchSetGroupState()
        {
            ItemType = SearchSetItemType.Group;
        }

        [JsonProperty("grouping_operator")]
        public SearchSetLogicalOperator GroupingOperator { get; set; }
    }
}

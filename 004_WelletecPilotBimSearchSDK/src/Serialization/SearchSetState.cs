/*
 * Root of a serialized search set, which holds the top group of the condition tree.
 */
using Newtonsoft.Json;

namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    [JsonObject]
    public class SearchSetState
    {
        [JsonProperty("root_group")]
        public SearchSetGroupState RootGroup { get; set; }
    }

    /// <summary>
    /// The converter attribute on the base class is what lets Items lists rebuild the right derived
    /// type for each element.
    /// </summary>
    [JsonObject]
    [JsonConverter(typeof(SearchSetStateItemConverter))]
    public class SearchSetStateItem
    {
        [JsonProperty("item_type")]
        public SearchSetItemType ItemType { get; set; }
    }
}

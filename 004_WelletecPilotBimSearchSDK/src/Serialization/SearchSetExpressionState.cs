/*
 * JSON shape of one search condition, mapped to snake_case keys. It sets its own item type so that
 * the polymorphic converter can recreate it when reading.
 */
using Newtonsoft.Json;

namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    [JsonObject]
    public class SearchSetExpressionState : SearchSetStateItem
    {
        public SearchSetExpressionState()
        {
            ItemType = SearchSetItemType.Expression;
        }

        [JsonProperty("field_name")]
        public string Field { get; set; }

        [JsonProperty("category_name")]
        public string Category { get; set; }

        [JsonProperty("field_type")]
        public PropertyDataType DataType { get; set; }

        [JsonProperty("equality_operator")]
        public SearchSetEqualityOperator EqualityOperator { get; set; }

        /// <summary>
        /// After reading, the converter replaces this with a value typed to match DataType, so a
        /// Double field always holds a double.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
    }
}

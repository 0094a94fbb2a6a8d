/*
 * Converts a search set between its object form and JSON with Newtonsoft.Json. Reading goes
 * through the polymorphic item converter attached to SearchSetStateItem.
 */
using System;
using Newtonsoft.Json;

namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    public class SearchSetSerializer : ISearchSetSerializer
    {
        public string SerializeToJson(SearchSetState searchSetState)
        {
            return searchSetState == null ? null : JsonConvert.SerializeObject(searchSetState);
        }

        /// <summary>
        /// Every exception is turned into false. Null or empty json still returns true with a null
        /// state.
        /// </summary>
        public bool TryDeserializeFromJson(string json, out SearchSetState searchSetState)
        {
            try
            {
                searchSetState = DeserializeFromJson(json);
                return true;
            }
            catch (Exception)
            {
                searchSetState = null;
                return false;
            }
        }

        public SearchSetState DeserializeFromJson(string json)
        {
            // A null or empty string yields null without calling Json.NET.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<SearchSetState>(json);
        }
    }    
}

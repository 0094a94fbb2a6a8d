/*
 * Serializable pair of a separator and an item format; OptIn means only the two [JsonProperty]
 * members reach JSON.
 */
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ArgumentTemplate : IArgumentTemplate
    {
        [JsonProperty]
        public string Separator { get; set; }
        [JsonProperty]
        public string ItemFormat { get; set; }
    }
}

using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The tabs open in the tab host, in their order, saved through the settings serializer and
    /// restored at the next start. They name the server's objects, so they are kept with the
    /// server's settings; with nothing stored the list is empty.
    /// </summary>
    public class TabState : ISupportSettingsSerialization
    {
        [SerializableSetting(StoreKind.Server)]
        public TabsListS TabsList { get; set; } = new TabsListS();

        public string UniqueName => "TabState";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName.Add(nameof(TabsList), new TabsListS());
        }
    }
}

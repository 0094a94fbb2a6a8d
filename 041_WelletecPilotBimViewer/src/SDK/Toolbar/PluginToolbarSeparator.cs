/*
 * Holds only the identifier of a plugin toolbar separator, set once at construction.
 */
using Welletec.Pilot.Bim.SDK.ModelTab.Toolbar;

namespace Welletec.Pilot.BimViewer.SDK.Toolbar
{
    public class PluginToolbarSeparator : IToolbarSeparator
    {
        public PluginToolbarSeparator(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}

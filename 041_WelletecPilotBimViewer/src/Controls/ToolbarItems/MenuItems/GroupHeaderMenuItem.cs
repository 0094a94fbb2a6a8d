/*
 * Menu entry whose header text is fixed at construction; ToString returns it, so a list without an
 * item template shows the header.
 */
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems.MenuItems
{
    public class GroupHeaderMenuItem : PropertyChangedBase
    {
        public GroupHeaderMenuItem(string header)
        {
            Header = header;
        }

        public string Header { get; }

        public override string ToString()
        {
            return Header;
        }
    }
}

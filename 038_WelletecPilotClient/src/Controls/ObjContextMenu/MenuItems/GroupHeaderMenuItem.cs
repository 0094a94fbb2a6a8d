/*
 * Holds a fixed header for a group heading in a menu, and ToString returns that header so
 * plain-text displays show it.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems
{
    internal class GroupHeaderMenuItem : PropertyChangedBase
    {
        public GroupHeaderMenuItem(string header)
        {
            Header = header;
        }

        public string Header { get; private set; }

        public override string ToString()
        {
            return Header;
        }
    }
}

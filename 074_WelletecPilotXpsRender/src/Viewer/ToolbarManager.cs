using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// The viewer toolbar's buttons added by its host (the XPS viewer's open, save and full-screen
    /// buttons): a button goes to the left or the right part of the toolbar, at its end or its
    /// start; a separator stands after the button of the given automation id.
    /// </summary>
    public class ToolbarManager
    {
        private readonly ObservableCollection<ToolbarItem> _leftItems = new ObservableCollection<ToolbarItem>();
        private readonly ObservableCollection<ToolbarItem> _rightItems = new ObservableCollection<ToolbarItem>();
        private readonly ObservableCollection<string> _separatorsAfter = new ObservableCollection<string>();

        public void AddToolbarButton(ToolbarItem item, bool alignRight, bool insertFirst)
        {
            var items = alignRight ? _rightItems : _leftItems;
            // A button already standing (the host adds its buttons again for each new preview
            // model) is moved, not doubled.
            var standing = items.FirstOrDefault(i => item.AutomationId != null && i.AutomationId == item.AutomationId);
            if (standing != null)
            {
                items.Remove(standing);
            }

            if (insertFirst)
            {
                items.Insert(0, item);
            }
            else
            {
                items.Add(item);
            }
        }

        public void AddSeparator(string afterAutomationId)
        {
            if (!_separatorsAfter.Contains(afterAutomationId))
            {
                _separatorsAfter.Add(afterAutomationId);
            }
        }
    }
}

/*
 * Holds a boolean setting for an item's editable field list, and raises a change notification on
 * every assignment to Value, even when the value is unchanged.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public class BrowserBoolItem : BrowserSettingItemBase
    {
        private bool _value;

        public bool Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyOfPropertyChange("Value");
            }
        }

        public BrowserBoolItem(IBrowserCommandSource browserCommandSource, string id) : base(browserCommandSource, id)
        {
        }
    }
}

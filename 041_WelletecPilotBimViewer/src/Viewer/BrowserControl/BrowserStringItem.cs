/*
 * Holds a text setting for an item's editable field list; BrowserItem puts its name here under an
 * empty Title and reads it back.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public class BrowserStringItem : BrowserSettingItemBase
    {
        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyOfPropertyChange("Value");
            }
        }

        public BrowserStringItem(IBrowserCommandSource browserCommandSource, string id) : base(browserCommandSource, id)
        {
        }
    }
}

/*
 * Base for one editable field shown for a browser entry: it carries the shared command source, a
 * title that raises a change notification when set, and an automation identifier taken from the
 * constructor.
 */
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public class BrowserSettingItemBase : PropertyChangedBase
    {
        public IBrowserCommandSource BrowserCommandSource { get; }
        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyOfPropertyChange("Title");
            }
        }

        public string AutomationId { get; set; }

        public BrowserSettingItemBase(IBrowserCommandSource browserCommandSource, string id)
        {
            BrowserCommandSource = browserCommandSource;
            AutomationId = id;
        }
    }
}

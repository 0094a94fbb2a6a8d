using System;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.RealView.Browser
{
    /// <summary>
    /// The "up" entry of the photo browser, shown first below the linked root folder; opening it
    /// goes back to the folder before. It stands for no object.
    /// </summary>
    public class BrowserRootItem : PropertyChangedBase, IBrowserItem
    {
        private readonly IRealViewBrowserCommandSource _commandSource;

        public BrowserRootItem(IRealViewBrowserCommandSource commandSource)
        {
            _commandSource = commandSource;
        }

        public string Name => "..";

        public DateTime? Date => null;

        public IDataObject Source => null;

        public bool Update(IDataObject dataObject)
        {
            return false;
        }
    }
}

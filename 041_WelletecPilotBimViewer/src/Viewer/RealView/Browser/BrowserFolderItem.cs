/*
 * Wraps a folder data object for the photo browser, showing its display name and creation date.
 */
using System;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.RealView.Browser
{
    /// <summary>
    /// A folder of the photo browser; opening it shows its photos and folders.
    /// </summary>
    public class BrowserFolderItem : PropertyChangedBase, IBrowserItem
    {
        private readonly IRealViewBrowserCommandSource _commandSource;

        public BrowserFolderItem(IDataObject source, IRealViewBrowserCommandSource commandSource)
        {
            Source = source;
            _commandSource = commandSource;
        }

        public string Name => Source.DisplayName;

        public DateTime? Date => Source.Created;

        public IDataObject Source { get; private set; }

        public bool Update(IDataObject dataObject)
        {
            // Source is always replaced, but Name is raised and true returned only when the
            // display name differs. A change to the creation date alone returns false.
            var changed = Source.DisplayName != dataObject.DisplayName;
            Source = dataObject;
            if (changed)
                NotifyOfPropertyChange(nameof(Name));
            return changed;
        }
    }
}

/*
 * Supplies the commands the real view browser binds to: open the selected item, show it on disk,
 * open a photo with an application or another application, and set the camera for the selected
 * photo. It also lists the supported applications and offers a hook that is called when a photo
 * item is updated.
 */
using Welletec.Pilot.BimViewer.Tools.FileAssociation;
using Welletec.Pilot.BimViewer.Viewer.RealView.Browser;
using System.Collections.Generic;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.RealView
{
    public interface IRealViewBrowserCommandSource
    {
        ICommand OpenSelectedItemCommand { get; }

        ICommand ShowSelectedItemOnDiskCommand { get; }

        ICommand OpenSelectedPhotoWithAppCommand { get; }

        ICommand OpenSelectedPhotoWithOtherAppCommand { get; }

        ICommand SetCameraPositionForSelectedPhotoCommand { get; }

        IEnumerable<ApplicationInfo> SupportedApplications { get; }

        void OnPhotoItemUpdated(BrowserPhotoItem photo);
    }
}

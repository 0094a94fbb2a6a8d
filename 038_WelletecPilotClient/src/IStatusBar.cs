/*
 * Status bar whose handlers have the (sender, args) event shape, so they can subscribe to
 * save-as-image, print preparation and file load progress events; it also toggles download
 * progress visibility and exposes the theme.
 */
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client
{
    public interface IStatusBar
    {
        void OnSaveAsImageProgressChanged(object sender, PercentagesChangedEventArgs e);
        void OnPrintAsImagePrepareProcessChanged(object sender, PercentagesChangedEventArgs e);
        void OnFileLoadOperationProgress(object sender, FileOperationProgressEventArgs e);
        void SetFileDownloadProgressVisible(bool isVisible);
        ThemeNames Theme { get; }
    }
}

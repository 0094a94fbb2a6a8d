using Welletec.Pilot.BimViewer.Controls.AirspaceOverlay;
using Welletec.Pilot.BimViewer.Viewer.RenderView;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Popup
{
    /// <summary>
    /// The open remark's popup over the render view; the view places it by the remark's touch
    /// point.
    /// </summary>
    public class RemarkPopup : AirspaceOverlayPopupBase
    {
        private readonly RenderViewerViewModel _renderViewerViewModel;

        public RemarkPopup(RenderViewerViewModel renderViewerViewModel, IRemarkPopupViewModel viewModel)
        {
            _renderViewerViewModel = renderViewerViewModel;
            ViewModel = viewModel;
        }

        public IRemarkPopupViewModel ViewModel { get; }

        /// <summary>
        /// The commands of the remark's item in the remarks list (its sticker button's menu); null
        /// for a remark not yet created.
        /// </summary>
        public IRemarkCommandsSource RemarkCommandsSource =>
            _renderViewerViewModel.RemarksController?.GetRemarkItem(ViewModel.Id)?.RemarkCommandsSource;

        /// <summary>
        /// A popup closed for good tells its view model, so an unsaved new remark is dropped, and
        /// its remark's commands.
        /// </summary>
        public override void Hide(bool isDisposing)
        {
            base.Hide(isDisposing);
            if (isDisposing)
            {
                ViewModel.OnClosing();
                RemarkCommandsSource?.OnRemarkPopupClosing(ViewModel);
            }
        }
    }
}

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    /// <summary>
    /// A short text about the model shown over the render view, with a loading state.
    /// </summary>
    public class ModelInfoPopup : AirspaceOverlayPopupBase, IModelInfoPopup
    {
        private string _text;
        private bool _isLoading;

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange();
            }
        }
    }
}

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    /// <summary>
    /// Progress of a long scene operation, drawn over the render view.
    /// </summary>
    public class ProgressPopup : AirspaceOverlayPopupBase
    {
        private double _progress;
        private string _progressText;
        private bool _isInfinit;

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                NotifyOfPropertyChange();
            }
        }

        public string ProgressText
        {
            get => _progressText;
            set
            {
                _progressText = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True when the progress is not known.
        /// </summary>
        public bool IsInfinit
        {
            get => _isInfinit;
            set
            {
                _isInfinit = value;
                NotifyOfPropertyChange();
            }
        }
    }
}

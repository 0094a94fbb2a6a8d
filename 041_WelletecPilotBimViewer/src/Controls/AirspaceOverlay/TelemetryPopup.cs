namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    /// <summary>
    /// The renderer's telemetry in two columns: names and values, one a line.
    /// </summary>
    public class TelemetryPopup : AirspaceOverlayPopupBase
    {
        private const double POPUP_MARGIN = 20;
        private const double LINE_HEIGHT = 16;

        private string _message;
        private string _values;

        public TelemetryPopup()
        {
            Right = POPUP_MARGIN;
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(Height));
            }
        }

        public string Values
        {
            get => _values;
            set
            {
                _values = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Grows with the number of lines, so the popups below it can be placed.
        /// </summary>
        public override double Height => string.IsNullOrEmpty(_message) ? 0 : (_message.Split('\n').Length) * LINE_HEIGHT;
    }
}

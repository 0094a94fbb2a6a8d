using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Options
{
    /// <summary>
    /// The render options and measurement settings the options dialog hands to the settings
    /// manager together.
    /// </summary>
    public class DisplaySettings : IDisplaySettings
    {
        public DisplaySettings(RenderOptions renderOptions, MeasurementToolsSettings measurementToolsSettings)
        {
            RenderOptions = renderOptions;
            MeasurementToolsSettings = measurementToolsSettings;
        }

        public RenderOptions RenderOptions { get; }

        public MeasurementToolsSettings MeasurementToolsSettings { get; }
    }
}

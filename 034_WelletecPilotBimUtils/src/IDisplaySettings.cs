/*
 * Exposes the render options and measurement tool settings used for display.
 */
namespace Welletec.Pilot.BimUtils
{
    public interface IDisplaySettings
    {
        RenderOptions RenderOptions { get; }

        MeasurementToolsSettings MeasurementToolsSettings { get; }
    }
}

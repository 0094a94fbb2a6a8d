/*
 * Contract for a popup that holds displayed text and a loading flag.
 */
namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    public interface IModelInfoPopup
    {
        string Text { get; set; }
        bool IsLoading { get; set; }
    }
}

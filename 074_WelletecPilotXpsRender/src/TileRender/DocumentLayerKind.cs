/*
 * Kinds of document layer: label, checkbox or radio.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public enum DocumentLayerKind
    {
        Label = 0,
        Checkbox = 1,
        Radio = 2
    }
}

/*
 * Chooses the DPI axis, X or Y, used for scaling; DpiX is the default value.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public enum UnitDependsOn
    {
        DpiX,
        DpiY
    }
}

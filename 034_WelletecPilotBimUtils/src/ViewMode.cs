/*
 * Viewing modes: perspective, orthogonal, lightweight 3D or pseudo 3D.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum ViewMode
    {
        Perspective,
        Orthogonal,
        LightWeight3D,
        Pseudo3D
    }
}

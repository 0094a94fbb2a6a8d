/*
 * Nine graphic layer options. None is listed first, so it is the default value 0 that any unset
 * field of this enum holds.
 */
namespace Welletec.Pilot.SDK
{
    public enum GraphicLayerOption
    {
        None,
        Include,
        Embeded,
        Mixed,
        OnlyGraphicLayer,
        OnlyLabelsHolder,
        FloatingUnrelatableCurrentVersion,
        FloatingUnrelatableLastVersion,
        FloatingUnrelatableAllVersions
    }
}

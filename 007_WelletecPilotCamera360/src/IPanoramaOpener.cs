/*
 * Opens a panorama and returns a string as its result.
 */
namespace Welletec.Pilot.Camera360
{
    public interface IPanoramaOpener
    {
        string OpenPanorama();
    }
}

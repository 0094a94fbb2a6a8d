/*
 * Is told a panorama was chosen, receiving its annotation object.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    interface IPanoramaImageSelector
    {
        void OnPanoramaSelected(IDataObject annotationObject);
    }
}

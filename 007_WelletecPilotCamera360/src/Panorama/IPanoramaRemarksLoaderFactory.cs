/*
 * Creates a remarks loader for a 360 photo, given a dispatcher, a change listener and a version.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360.Panorama
{
    interface IPanoramaRemarksLoaderFactory
    {
        PanoramaRemarksLoader CreateLoader(IDataObject photo360, IContextThreadDispatcher dispatcher,
                                           IPanoramaRemarkChangeListener listener, DateTime verion);
    }
}

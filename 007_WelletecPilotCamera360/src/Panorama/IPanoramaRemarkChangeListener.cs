/*
 * Is notified when a panorama remark changes or is deleted.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360.Panorama
{
    interface IPanoramaRemarkChangeListener
    {
        void OnRemarkChanged(IDataObject remark);
        void OnRemarkDeleted(Guid id);
    }
}

/*
 * Holds whether remarks are shown and raises VisibilityChanged when it is set.
 */
using System;

namespace Welletec.Pilot.Camera360.Panorama
{
    interface IRemarksVisibilityService
    {
        void ChangeVisibility(bool isVisible);
        bool GetVisibility();

        event EventHandler<RemarksVisibilityServiceEventArgs> VisibilityChanged;
    }
}

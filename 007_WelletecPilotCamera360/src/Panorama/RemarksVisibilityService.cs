/*
 * Keeps a visibility flag that starts as visible. Every ChangeVisibility call raises
 * VisibilityChanged with the new value, even when the value is unchanged.
 */
using System;

namespace Welletec.Pilot.Camera360.Panorama
{
    class RemarksVisibilityService : IRemarksVisibilityService
    {
        public event EventHandler<RemarksVisibilityServiceEventArgs> VisibilityChanged;

        /// <summary>
        /// The flag is stored before the event fires, so handlers that call GetVisibility see the
        /// new value.
        /// </summary>
        public void ChangeVisibility(bool isVisible)
        {
            _isVisible = isVisible;
            VisibilityChanged?.Invoke(this, new RemarksVisibilityServiceEventArgs(isVisible));
        }

        public bool GetVisibility()
        {
            return _isVisible;
        }

        private bool _isVisible = true;
    }

    class RemarksVisibilityServiceEventArgs : EventArgs
    {
        public RemarksVisibilityServiceEventArgs(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; }
    }
}

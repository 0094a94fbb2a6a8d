/*
 * Requests hiding through Hide and reports completion with the Hidden event.
 */
using System;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public interface IHidingAnimator
    {
        void Hide();
        event EventHandler Hidden;
    }
}

/*
 * Raises an event when an element's fade-in animation starts.
 */
using System;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public interface IFadeInAnimationSupport
    {
        event EventHandler OnFadeInAnimationStarted;
    }
}

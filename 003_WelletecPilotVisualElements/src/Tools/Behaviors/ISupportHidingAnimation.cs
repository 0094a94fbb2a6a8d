/*
 * Lets a host give an element the animator used to hide it.
 */
namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public interface ISupportHidingAnimation
    {
        IHidingAnimator HidingAnimator { set; }
    }
}

using System.Windows.Input;

namespace Welletec.Pilot.Theme.KeyGestureSchemes.SharedResources
{
    /// <summary>
    /// A key scheme of the message editors: the gesture that sends and the one that starts a new
    /// line.
    /// </summary>
    public interface IKeyGesture
    {
        KeyGesture SendMessageKeyGesture { get; }

        KeyGesture NewLineKeyGesture { get; }
    }
}

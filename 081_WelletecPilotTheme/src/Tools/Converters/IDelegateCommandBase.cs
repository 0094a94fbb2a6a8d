using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    /// <summary>
    /// A command that carries its own presentation: caption, hint, input gesture text and icon,
    /// read by the tooltips and the toolbar.
    /// </summary>
    public interface IDelegateCommandBase
    {
        string Caption { get; }

        string Hint { get; }

        string InputGestureText { get; }

        ImageSource Icon { get; }
    }
}

using System.Windows.Controls;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// The one-line text input of the card dialogs' balloons (the auto-import window's reason
    /// input).
    /// </summary>
    public class BalloonEdit : TextBox
    {
    }
}

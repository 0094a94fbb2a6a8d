using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// The colours of the user states (0 to 7) in one theme.
    /// </summary>
    public interface IUserStateColorScheme
    {
        Color GetColor(int stateColor);
    }
}

using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The title of a tab of the tab host, which the view model shown in it changes.
    /// </summary>
    public interface ITabTitleChangeProvider : ITitleChangeProvider, ITab
    {
    }
}

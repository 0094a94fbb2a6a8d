namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    /// <summary>
    /// What a title bar button does to its window.
    /// </summary>
    public enum TitleBarCommand
    {
        Minimize,
        Maximize,
        Restore,
        Close
    }
}

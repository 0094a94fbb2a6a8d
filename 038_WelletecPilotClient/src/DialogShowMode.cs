namespace Welletec.Pilot.Client
{
    /// <summary>
    /// How a dialog is shown: over the main window, as a window of its own (the tray's dialogs), or
    /// standalone before the main window exists (start).
    /// </summary>
    public enum DialogShowMode
    {
        Dependent,
        Standalone,
        AttachedToMainWindow,
        AsIndependentWindow,
        StartupView,
        AlwaysShow
    }
}

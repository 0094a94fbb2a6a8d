namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    /// <summary>
    /// Variable for detailing
    /// </summary>
    public enum TessellationDetailLevel
    {
        /// <summary>
        /// Higher values mean coarser tessellation: ExtraLow is 1000, High is 1.
        /// </summary>
        ExtraLow = 1000,
        Low = 100,
        Medium = 10,
        High = 1
    }
}

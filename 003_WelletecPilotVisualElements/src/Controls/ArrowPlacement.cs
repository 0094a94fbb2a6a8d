namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Описывает возможное размещение области показа в окне
    /// </summary>
    public enum ArrowPlacement
    {
        /// <summary>
        /// Размещение под окном
        /// </summary>
        Bottom,
        /// <summary>
        /// Размещение над окном
        /// </summary>
        Top
    }
}

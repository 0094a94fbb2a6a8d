namespace Welletec.Pilot.VisualElements.Controls.Windows
{
    /// <summary>
    /// Описывает объект, предоставляющий заголовок
    /// </summary>
    public interface ITitleProvider
    {
        /// <summary>
        /// Получает заголовок
        /// </summary>
        string Title { get; }
    }
}

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Описывает метод для обработки события изменения выбранного значения времени TimeSelection
    /// </summary>
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}

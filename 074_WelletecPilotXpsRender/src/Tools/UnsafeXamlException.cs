using System.Windows.Markup;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Класс исключения, вызванного опасным XAML-документом. Унаследован от типового класса ошибок при
    /// разборе содержимого XAML-документов. 
    /// </summary>
    public class UnsafeXamlException : XamlParseException
    {
        /// <summary>
        /// Конструктор исключения, вызванного опасным XAML-документом.
        /// </summary>
        /// <param name="message">Текст ошибки с пояснениями.</param>
        public UnsafeXamlException(string message) : base(message)
        {
            
        }
    }
}

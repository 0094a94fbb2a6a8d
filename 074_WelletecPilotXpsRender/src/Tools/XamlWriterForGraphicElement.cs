using System.Windows.Markup;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class XamlWriterForGraphicElement
    {
        /// <summary>
        /// Removes the WPF presentation namespace and puts additionalAttributes in its place, so
        /// the caller supplies attributes such as stroke and colour. Replacing "{}{" with "{"
        /// removes the markup-extension escape.
        /// </summary>
        public static string Save(object graphicElement, string additionalAttributes = "")
        {
            // так как graphicElement  может быть не только фигура (со своими параметрами толщины и цвета, но и template , кусок иконки.
            // то данные параметры передаются через функцию additionalAttributes.
            var savedGraphicElement = XamlWriter.Save(graphicElement)
                .Replace("{}{","{")
                .Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", additionalAttributes).Trim();

            return savedGraphicElement;

        }
    }
}

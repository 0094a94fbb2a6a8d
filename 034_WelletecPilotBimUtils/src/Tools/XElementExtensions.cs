using System;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.BimUtils.Tools
{
    /// <summary>
    /// Расширения для <see cref="XElement"/>
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Получение атрибута XML тега без учёта регистра имени
        /// </summary>
        /// <param name="element"> Элемент в котором хранится атрибут</param>
        /// <param name="name"> Имя атрибута</param>
        /// <returns>Атрибут или null</returns>
        public static XAttribute GetAttributeIgnoreCase(this XElement element, string name)
        {
            // Compares the full attribute name, so a namespaced attribute matches only if its
            // namespace text is included in name. Returns the first match when several differ only
            // by case.
            return element.Attributes()
                .FirstOrDefault(a => string.Equals(a.Name.ToString(), name,
                    StringComparison.InvariantCultureIgnoreCase));
        }
    }
}

using System;
using System.Linq;
using System.Xml;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Scans XPS page markup for image references; any element attribute named like ImageSource, or
    /// a Fill using StaticResource, counts as an image.
    /// </summary>
    class XpsImageSeracher
    {
        /// <summary>
        /// Производим построчную проверку XAML-разметки документа XPS -  ищем ссылки на изображения.
        /// </summary>
        /// <param name="nodeReader"> Ридер построчного чтения документа XPS </param>
        /// <returns> true - если найдена хотя бы одна ссылка на изображение;
        /// false - если среди всей разметки документа XPS НЕ найдена ни одной ссылки на изображение </returns>
        public static bool SearchForImage(XmlReader nodeReader)
        {
            bool nextString;
            bool imageFinded = false;

            // Производим построчное чтение документа XPS до конца
            do
            {
                // Если у элемента есть атрибуты - проверяем, содержит ли какой-либо из них
                // ссылку на изображение: "Fill" со "StaticResource" или "ImageSource"

                if (nodeReader.AttributeCount > 0)
                {
                    // Поэлементно проверяем все атрибуты элемента:
                    // Если хотя бы один атрибут содержит ссылку на изображение - прекращаем проверку атрибутов

                    nodeReader.MoveToFirstAttribute();
                    bool nextAttribute;
                    do
                    {
                        // Если найден обязательный признак ссылки на ресурс, отмечаем найденное изображение
                        if (nodeReader.Name.Equals("Fill") && nodeReader.Value.Contains("StaticResource"))
                        { imageFinded = true; break; }
                           
                        // Matches any attribute whose name contains ImageSource, whatever its
                        // value.
                        if (nodeReader.Name.Contains("ImageSource"))
                        { imageFinded = true; break; }
                       
                        nextAttribute = nodeReader.MoveToNextAttribute();
                    } while (nextAttribute && !imageFinded);

                    // Returns the reader from the attributes to the element so the next Read
                    // advances to the following node.
                    nodeReader.MoveToElement();
                }
                // Reading continues to the end even after an image is found, so the whole reader
                // is always consumed.
                nextString = nodeReader.Read();
            }
            while (nextString);

            return imageFinded;
        }
    }
}

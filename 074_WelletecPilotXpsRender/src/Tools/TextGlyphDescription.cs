using System.Windows;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Описание текста.
    /// </summary>
    public class TextGlyphDescription
    {
        /// <summary>
        /// Строка юникода
        /// </summary>
        public string UnicodeString { get; set; }
        
        /// <summary>
        /// семейство шрифтов
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// размер шрифта
        /// </summary>
        public int FontSize { get; set; }

        /// <summary>
        /// Отступ по X
        /// </summary>
        public int OffsetX { get; set; }

        /// <summary>
        /// Отступ по Y
        /// </summary>
        public int OffsetY { get; set; }

        /// <summary>
        /// Горизонтальное выравнивание.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Вертикальное выравнивание.
        /// </summary>
        public VerticalAlignment VerticalAlignment { get; set; }
    }
}

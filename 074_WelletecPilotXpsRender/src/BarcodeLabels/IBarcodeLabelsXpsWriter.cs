using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// Contract for stamping XPS pages. Text labels travel as tuples of (string, Uri, Stream),
    /// built by GenerateGlyphsFromTextBlocks for a given page size. They are passed to
    /// AddTextLabelsAndBarcode, which returns a new stream. The barcode argument defaults to null,
    /// so its labels-only form needs no barcode.
    /// </summary>
    public interface IBarcodeLabelsXpsWriter
    {
        /// <summary>
        /// Получить список глифов xml (содержимое xps-файлов в памяти) для текстовых блоков
        /// </summary>
        /// <param name="textLabelsConfiguration">конфигурация текстовых блоков</param>
        /// <param name="pageWidth">ширина страницы</param>
        /// <param name="pageHeight">высота страницы</param>
        List<Tuple<string, Uri, Stream>> GenerateGlyphsFromTextBlocks(string textLabelsConfiguration, double pageWidth, double pageHeight);

        /// <summary>
        /// Добавление текстовых блоков и баркода для каждой страницы
        /// </summary>
        /// <param name="sourceStream">исходные данные</param>
        /// <param name="textLabels">текстовые блоки для добавления</param>
        /// <param name="barcode">информация о баркоде для добавления</param>
        Stream AddTextLabelsAndBarcode(Stream sourceStream, List<Tuple<string, Uri, Stream>> textLabels, Tuple<Tuple<string, Uri, Stream>, HorizontalAlignment, VerticalAlignment, double> barcode = null);

        /// <summary>
        /// получить ширину и высоту первой страницы в исходном файле
        /// </summary>
        Tuple<double, double> GetFirstPageWidthAndHeight(Stream docStream);
    }
}

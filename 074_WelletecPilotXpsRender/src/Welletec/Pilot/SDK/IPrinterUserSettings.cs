using System.IO;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Настройки печати для принтера
    /// </summary>
    public interface IPrinterUserSettings
    {
        /// <summary>
        /// Имя очереди печати
        /// </summary>
        string PrinterQueueName { get; }

        /// <summary>
        /// Сервер печати
        /// </summary>
        string PrinterServerName { get; }

        /// <summary>
        /// Имя задачи печати
        /// </summary>
        string PrintJobName { get; }

        /// <summary>
        /// Поток с xml - иструкцией печати для данного принтера
        /// </summary>
        Stream XmlPrintTicket { get; }

        /// <summary>
        /// Подгонять размер документа под размер листа принтера
        /// </summary>
        bool? NeedFitToPaper { get; }

        /// <summary>
        /// Подгоняет размер документа под размер листа и поворачивает его в случае, если это необходимо
        /// </summary>
        bool? NeedAutoRotateAndCenter { get; }

        /// <summary>
        /// Подбирает лоток подачи в зависимости от размера листа
        /// </summary>
        bool? NeedAutoSelectPaperSource { get; }

        /// <summary>
        /// Печатать как изображения
        /// </summary>
        bool? NeedPrintAsImage { get; }

        /// <summary>
        /// Печатать аннотации
        /// </summary>
        bool? NeedToPrintAnnotations { get; }

        /// <summary>
        /// Выбранные страницы для печати
        /// </summary>
        int[] PagesPrintOrder { get; }

        /// <summary>
        /// Масштаб печати в процентном соотношении
        /// </summary>
        int Scale { get; }
    }
}

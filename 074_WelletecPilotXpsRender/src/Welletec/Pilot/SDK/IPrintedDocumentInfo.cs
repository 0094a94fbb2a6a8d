using System;
using System.IO;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Интерфейс для описания печатаемого документа
    /// </summary>
    public interface IPrintedDocumentInfo
    {
        /// <summary>
        /// Настройки принтера, к которому относится документ
        /// </summary>
        IPrinterUserSettings PrinterSettings { get; }

        /// <summary>
        /// Поток с xps - документом или png - изображением
        /// </summary>
        Stream DocumentStream { get; }

        Guid DocumentId { get; }
    }
}

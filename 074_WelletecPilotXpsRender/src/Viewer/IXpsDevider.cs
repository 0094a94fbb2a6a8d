using System;
using System.IO;
using Path = System.IO.Path;
using System.IO.Packaging;
using Welletec.Pilot.SDK.ViewSyncMaster;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// Splits an XPS document into parts according to the display mode and reports completion
    /// through DivideCompleted.
    /// </summary>
    public interface IXpsDevider
    {
        /// <summary>
        /// Статус разделения документа документа на части
        /// </summary>
        bool IsDivided { get; } 

        /// <summary>
        /// Инициировать процесс разделения файла Xps на части в соответствии с выбранным режимом .
        /// </summary>
        /// <param name="renderMode"> Текущий режим отображения файла XPS.</param>
        void DivideProcess(RenderMode renderMode);

        /// <summary>
        /// Событие, сигнализирующее о завершении процесса разделения файла XPS.
        /// </summary>
        event EventHandler<DivisionCompletedEventArgs> DivideCompleted;

        /// <summary>
        /// Прекращает работу ресурсов разделенного документа. Очищает созданную папку с разделенными файлами.
        /// </summary>
        void Clear();

        /// <summary>
        /// Создать пустой документ Xps (заглушку).
        /// </summary>
        void CreateEmptyXps();
    }
}

using System;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Содержит информацию по штампу файла.
    /// Предназначен для использования подключаемыми модулями.
    /// 
    /// Передает параметры штампа подключаемому модулю. 
    /// </summary>
    public interface IFacsimile
    {
        /// <summary>
        /// Идентификатор объекта, на котором расположен штамп.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Смещение сверху страницы от контрольной точки, заданной PositionId.
        /// </summary>
        double OffsetY { get; }

        /// <summary>
        /// Смещение слева от страницы от контрольной точки, заданной PositionId.
        /// </summary>
        double OffsetX { get; }

        /// <summary>
        /// Коэффициент растажения рисунка.
        /// X - по горизонтали, Y - по вертикали
        /// </summary>
        Point Scale { get; }

        /// <summary>
        /// Угол поворота штампа.
        /// </summary>
        double Angle { get; }


        /// <summary>
        /// Определяет позицию штампа.
        /// </summary>
        int PositionId { get; }

        /// <summary>
        /// Задает вертикальное выравнивание.
        /// </summary>
        VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Задает горизонтальное выравнивание.
        /// </summary>
        HorizontalAlignment HorizontalAlignment { get; set; }
    }
}

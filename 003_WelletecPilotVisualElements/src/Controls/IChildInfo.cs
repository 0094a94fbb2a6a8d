using System.Windows;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Описывает объект с координатами дочерних элементов
    /// </summary>
    public interface IChildInfo
    {
        /// <summary>
        /// Получает координаты
        /// </summary>
        /// <param name="itemIndex">Индекс дочернего элемента</param>
        Rect GetChildRect(int itemIndex);
    }
}

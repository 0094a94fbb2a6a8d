using System;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// Separates programmatic value changes from user input.
    /// </summary>
    public interface IAttributeValueChangedNotifier
    {
        /// <summary>
        /// Нотификация об изменении значения атрибута, не имеющая отношения к вводу данных пользователем.
        /// Может быть сгенерирована расчетом, перевыпуском сообщения и т.п.
        /// </summary>
        event EventHandler<ValueChangedEventArgs> AttributeValueChanged;
    }
}

using System;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Класс-аргумент для события об изменении
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Конструктор класса UpdateEventArgs
        /// </summary>
        /// <param name="change">Изменение</param>
        public UpdateEventArgs(string change)
        {
            // The text is stored as given, with no check, so null or empty is kept and handlers
            // must allow for it; the private setter means it cannot change after construction.
            Change = change;
        }

        /// <summary>
        /// Строка с изменением
        /// </summary>
        public string Change { get; private set; }
    }
}

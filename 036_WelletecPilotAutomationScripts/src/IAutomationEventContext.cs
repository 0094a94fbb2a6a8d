using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Интерфейс, описывающий контекст события автоматизации, связанного с объектом и его изменениями.
    /// </summary>
    public interface IAutomationEventContext
    {
        /// <summary>
        /// Получает исходный объект, связанный с событием.
        /// </summary>
        INObject Source { get; }

        /// <summary>
        /// Получает коллекцию изменений, произошедших в результате события.
        /// </summary>
        IEnumerable<INChange> Changes { get; }

        /// <summary>
        /// Получает пользователя, инициировавшего событие.
        /// </summary>
        INPerson InitiatingPerson { get; }

        /// <summary>
        /// Identity of the changeset that raised the event.
        /// </summary>
        Guid ChangesetIdentity { get; }

        /// <summary>
        /// Получает дату и время возникновения события.
        /// </summary>
        DateTime EventDate { get; }
    }
}

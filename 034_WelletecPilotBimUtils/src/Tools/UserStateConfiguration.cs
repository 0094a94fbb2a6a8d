using System;
using System.Xml.Linq;

namespace Welletec.Pilot.BimUtils.Tools
{
    /// <summary>
    /// Настройка пользовательского состояния, используемая для ограничения параметров состояния в приложении
    /// </summary>
    public class UserStateConfiguration
    {
        /// <summary>
        /// Название атрибута машины состояний
        /// </summary>
        public const string STATE_MACHINE_ID_ATTR_NAME = "StateMachineId";

        /// <summary>
        /// Получает значение из поля какой машины состояний использовать
        /// </summary>
        /// <param name="config">Xml конфига</param>
        /// <returns>Идентификатор машины состояний</returns>
        public static Guid GetStateMachineId(string config)
        {
            // Any parse failure, including malformed XML or an invalid Guid, yields Guid.Empty
            // instead of an exception.
            try
            {
                var stateMachineId = XElement.Parse(config)
                    .GetAttributeIgnoreCase(STATE_MACHINE_ID_ATTR_NAME)?.Value;

                // A missing attribute also yields Guid.Empty.
                return stateMachineId == null ? Guid.Empty : Guid.Parse(stateMachineId);
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }
    }
}

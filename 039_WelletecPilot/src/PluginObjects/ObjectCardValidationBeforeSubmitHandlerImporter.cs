using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Класс импортера контроллера карточки.
    /// </summary>
    [ImportPartDefinitionType]
    internal class ObjectCardValidationBeforeSubmitHandlerImporter : IPartDefinitionImporterMany<IObjectCardValidationBeforeSubmitHandler>
    {
        /// <summary>
        /// Возвращает контроллер карточки.
        /// </summary>
        /// <returns>Контроллер карточки.</returns>
        public IEnumerable<IObjectCardValidationBeforeSubmitHandler> GetImport()
        {
            // Returns every exported validation handler. The result starts as an empty sequence,
            // so with no add-ins callers enumerate nothing instead of getting null. Handlers are
            // not wrapped.
            return _handlers;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов.
        /// </summary>
        public void OnImportsSatisfied()
        {
        }

        /// <summary>
        /// Коллекция обработчиков контроллера карточки.
        /// </summary>
        [ImportMany(typeof(IObjectCardValidationBeforeSubmitHandler))]
        private IEnumerable<IObjectCardValidationBeforeSubmitHandler> _handlers = Enumerable.Empty<IObjectCardValidationBeforeSubmitHandler>();
    }
}

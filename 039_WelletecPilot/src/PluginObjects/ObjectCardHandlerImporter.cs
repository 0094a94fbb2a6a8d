using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер обработчика места появления кнопки "Открыть" в карточке объекта.
    /// </summary>
    [ImportPartDefinitionType]
    internal class ObjectCardHandlerImporter : IPartDefinitionImporterMany<IObjectCardHandler>
    {
        /// <summary>
        /// Возвращает обработчик места появления кнопки "Открыть" в карточке объекта.
        /// </summary>
        /// <returns>Обработчик места появления кнопки "Открыть" в карточке объекта.</returns>
        public IEnumerable<IObjectCardHandler> GetImport()
        {
            // Returns every exported handler. The result is never null: it starts as an empty
            // sequence, and MEF replaces it during composition. Handlers are returned without a
            // cross-domain wrapper.
            return _handlers;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов.
        /// </summary>
        public void OnImportsSatisfied()
        {
        }

        /// <summary>
        /// Коллекция обработчиков импортера обработчика места появления кнопки "Открыть" в карточке объекта.
        /// </summary>
        [ImportMany(typeof(IObjectCardHandler))]
        private IEnumerable<IObjectCardHandler> _handlers = Enumerable.Empty<IObjectCardHandler>();
    }
}

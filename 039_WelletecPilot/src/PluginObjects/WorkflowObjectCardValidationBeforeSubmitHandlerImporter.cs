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
    internal class WorkflowObjectCardValidationBeforeSubmitHandlerImporter : IPartDefinitionImporterMany<IWorkflowObjectCardValidationBeforeSubmitHandler>
    {
        /// <summary>
        /// Возвращает контроллер карточки.
        /// </summary>
        /// <returns>Контроллер карточки.</returns>
        public IEnumerable<IWorkflowObjectCardValidationBeforeSubmitHandler> GetImport()
        {
            // Returns every exported workflow validation handler. The field starts as an empty
            // sequence, so callers can enumerate it even when no add-in supplies one. Handlers are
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
        [ImportMany(typeof(IWorkflowObjectCardValidationBeforeSubmitHandler))]
        private IEnumerable<IWorkflowObjectCardValidationBeforeSubmitHandler> _handlers = Enumerable.Empty<IWorkflowObjectCardValidationBeforeSubmitHandler>();
    }
}

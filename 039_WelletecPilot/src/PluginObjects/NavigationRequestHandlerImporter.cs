using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер обработчика запросов навигации.
    /// </summary>
    [ImportPartDefinitionType]
    internal class NavigationRequestHandlerImporter : IPartDefinitionImporter<INavigationRequestHandler>
    {
        /// <summary>
        /// Обработчик запросов навигации.
        /// </summary>
        [Import(typeof(INavigationRequestHandler), AllowDefault = true)]
        private INavigationRequestHandler _navigationRequestHandler;

        #region Implementation of IPartDefinitionImporter<INavigationRequestHandler>

        /// <summary>
        /// Получить MEF - объект.
        /// </summary>
        /// <returns>Объект.</returns>
        public INavigationRequestHandler GetImport()
        {
            // Returns null when no add-in exports a navigation handler. A non-null result is the
            // cross-domain wrapper, not the add-in's object.
            return _navigationRequestHandler;
        }

        #endregion

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only a non-null import gets wrapped. A missing handler stays null rather than being
            // replaced by an empty wrapper.
            if (_navigationRequestHandler != null)
                _navigationRequestHandler = new CrossDomainNavigationRequestHandler(_navigationRequestHandler);
        }
    }
}

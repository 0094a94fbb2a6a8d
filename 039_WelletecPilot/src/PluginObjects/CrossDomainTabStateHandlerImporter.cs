using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер обработчика состояния вкладок
    /// </summary>
    [ImportPartDefinitionType]
    internal class CrossDomainTabStateHandlerImporter : IPartDefinitionImporter<ITabStateHandler>
    {
        /// <summary>
        /// Обработчик состояния вкладок
        /// </summary>
        [Import(typeof(ITabStateHandler), AllowDefault = true)]
        private ITabStateHandler _tabStateHandler;
        #region Implementation of IPartDefinitionImporter<ITabStateHandler>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public ITabStateHandler GetImport()
        {
            // Returns null when no add-in exports a tab-state handler. Otherwise it returns the
            // cross-domain wrapper set in OnImportsSatisfied.
            return _tabStateHandler;
        }

        #endregion

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has filled the field. Null is kept so callers can tell
            // that no add-in handles tab state.
            if (_tabStateHandler != null)
                _tabStateHandler = new CrossDomainTabStateHandler(_tabStateHandler);
        }
    }
}

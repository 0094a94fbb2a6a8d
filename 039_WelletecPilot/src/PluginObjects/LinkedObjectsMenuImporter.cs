using System.ComponentModel.Composition;

using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер корневого меню связанных объектов
    /// </summary>
    [ImportPartDefinitionType]
    internal class LinkedObjectsMenuImporter : IPartDefinitionImporter<IMenu<LinkedObjectsContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<LinkedObjectsContext>), AllowDefault = true)]
        private IMenu<LinkedObjectsContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<LinkedObjectsContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<LinkedObjectsContext> GetImport()
        {
            // Returns null when no add-in exports this menu. After composition, a non-null result
            // is the cross-domain wrapper around the add-in's menu.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only a non-null import gets wrapped. Null keeps meaning that no add-in supplied a
            // menu for linked objects.
            if (_menu != null)
                _menu = new CrossDomainMenu<LinkedObjectsContext>(_menu);
        }

        #endregion
    }
}

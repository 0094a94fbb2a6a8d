using System;
using System.ComponentModel.Composition;

using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер корневого меню связанных заданий
    /// </summary>
    [ImportPartDefinitionType]
    [Obsolete]
    internal class LinkedTasksMenuImporter : IPartDefinitionImporter<IMenu<LinkedTasksContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<LinkedTasksContext>), AllowDefault = true)]
        private IMenu<LinkedTasksContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<LinkedTasksContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<LinkedTasksContext> GetImport()
        {
            // Returns null when no add-in exports this menu. A non-null value is the cross-domain
            // wrapper. The class is marked obsolete but still takes part in composition.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only a menu that was actually imported gets wrapped. Wrapping null would hide the
            // fact that no add-in supplied this menu.
            if (_menu != null)
                _menu = new CrossDomainMenu<LinkedTasksContext>(_menu);
        }

        #endregion
    }
}

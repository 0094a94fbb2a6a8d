using System.ComponentModel.Composition;

using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню списка шаблонов заданий
    /// </summary>
    [ImportPartDefinitionType]
    internal class TasksTemplatesMenuImporter : IPartDefinitionImporter<IMenu<TasksTemplatesViewContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<TasksTemplatesViewContext>), AllowDefault = true)]
        private IMenu<TasksTemplatesViewContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<TasksTemplatesViewContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<TasksTemplatesViewContext> GetImport()
        {
            // Returns null when no add-in exports this menu. A non-null value is the cross-domain
            // wrapper around the add-in's menu.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only an imported menu gets wrapped. Null stays null, meaning that no add-in supplied
            // a menu for the task-template list.
            if (_menu != null)
                _menu = new CrossDomainMenu<TasksTemplatesViewContext>(_menu);
        }

        #endregion
    }
}

using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню списка объектов в папке
    /// </summary>
    [ImportPartDefinitionType]
    internal class ObjectsMenuImporter : IPartDefinitionImporter<IMenu<ObjectsViewContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<ObjectsViewContext>), AllowDefault = true)]
        private IMenu<ObjectsViewContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<ObjectsViewContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<ObjectsViewContext> GetImport()
        {
            // Returns null when no add-in exports this menu. Otherwise it returns the wrapper set
            // in OnImportsSatisfied, not the add-in's object itself.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has set the field. A null import is left as is so callers
            // can tell that no menu exists.
            if (_menu != null)
                _menu = new CrossDomainMenu<ObjectsViewContext>(_menu);
        }

        #endregion
    }
}

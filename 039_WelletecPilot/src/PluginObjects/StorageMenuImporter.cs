using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню хранилища
    /// </summary>
    [ImportPartDefinitionType]
    internal class StorageMenuImporter : IPartDefinitionImporter<IMenu<StorageContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<StorageContext>), AllowDefault = true)]
        private IMenu<StorageContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<StorageContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<StorageContext> GetImport()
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
            // The wrap happens after MEF has filled the field. A missing import stays null rather
            // than becoming an empty wrapper.
            if (_menu != null)
                _menu = new CrossDomainMenu<StorageContext>(_menu);
        }

        #endregion
    }
}

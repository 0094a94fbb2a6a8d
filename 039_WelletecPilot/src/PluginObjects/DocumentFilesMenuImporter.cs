using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню списка файлов внутренней страницы объекта
    /// </summary>
    [ImportPartDefinitionType]
    internal class DocumentFilesMenuImporter : IPartDefinitionImporter<IMenu<DocumentFilesContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<DocumentFilesContext>), AllowDefault = true)]
        private IMenu<DocumentFilesContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<DocumentFilesContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<DocumentFilesContext> GetImport()
        {
            // Returns null when no add-in exports this menu. Otherwise it returns the wrapper made
            // in OnImportsSatisfied, not the add-in's own object.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has filled the field. A missing import stays null so
            // callers can skip the menu.
            if (_menu != null)
                _menu = new CrossDomainMenu<DocumentFilesContext>(_menu);
        }

        #endregion
    }
}

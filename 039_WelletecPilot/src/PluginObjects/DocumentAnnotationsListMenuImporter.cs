using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню списка всех заметок
    /// </summary>
    [ImportPartDefinitionType]
    internal class DocumentAnnotationsListMenuImporter : IPartDefinitionImporter<IMenu<DocumentAnnotationsListContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<DocumentAnnotationsListContext>), AllowDefault = true)]
        private IMenu<DocumentAnnotationsListContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<DocumentAnnotationsListContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<DocumentAnnotationsListContext> GetImport()
        {
            // Returns null when no add-in exports this menu. Otherwise it returns the cross-domain
            // wrapper made in OnImportsSatisfied.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has set the field. Null is left as is, meaning that no
            // add-in extends the annotations list menu.
            if (_menu != null)
                _menu = new CrossDomainMenu<DocumentAnnotationsListContext>(_menu);
        }

        #endregion
    }
}

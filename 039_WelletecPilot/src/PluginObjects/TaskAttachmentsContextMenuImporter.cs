using System.ComponentModel.Composition;

using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню контекста вложений, отображаемых в окне редактирования заметки на задаче
    /// </summary>
    [ImportPartDefinitionType]
    internal class TaskAttachmentsContextMenuImporter : IPartDefinitionImporter<IMenu<AttachmentManagerContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<AttachmentManagerContext>), AllowDefault = true)]
        private IMenu<AttachmentManagerContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<AttachmentManagerContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<AttachmentManagerContext> GetImport()
        {
            // Returns null when no add-in exports this menu, because the import allows a default.
            // After composition, a non-null value is the cross-domain wrapper rather than the
            // add-in's own object.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The menu is wrapped only after MEF has set the field. Null is left as is, so callers
            // still see that no menu exists.
            if (_menu != null)
                _menu = new CrossDomainMenu<AttachmentManagerContext>(_menu);
        }

        #endregion
    }
}

using System.ComponentModel.Composition;

using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер контекстного меню для временного файла, открытого во встроенном просмотрщике
    /// </summary>
    [ImportPartDefinitionType]
    internal class XpsRenderContextMenuImporter : IPartDefinitionImporter<IMenu<XpsRenderClickPointContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<XpsRenderClickPointContext>), AllowDefault = true)]
        private IMenu<XpsRenderClickPointContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<XpsRenderClickPointContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<XpsRenderClickPointContext> GetImport()
        {
            // Returns null when no add-in exports this menu. Otherwise it returns the cross-domain
            // wrapper, not the add-in's own menu object.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has set the field. Null is left as is so callers can tell
            // that no viewer context menu exists.
            if (_menu != null)
                _menu = new CrossDomainMenu<XpsRenderClickPointContext>(_menu);
        }

        #endregion
    }
}

using System.ComponentModel.Composition;

using Welletec.Pilot.PluginObjects.CrossDomainWrappers.HotKey;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер клавиатурной комбинации для временного файла, открытого во встроенном средстве просмотра
    /// </summary>
    [ImportPartDefinitionType]
    internal class XpsRenderHotKeyImporter : IPartDefinitionImporter<IHotKey<XpsRenderContext>>
    {
        /// <summary>
        /// Контекст, в котором была нажата клавиатурная комбинация
        /// </summary>
        [Import(typeof(IHotKey<XpsRenderContext>), AllowDefault = true)]
        private IHotKey<XpsRenderContext> _hotKey;

        #region Implementation of IPartDefinitionImporter<IHotKey<XpsRenderContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IHotKey<XpsRenderContext> GetImport()
        {
            // Returns null when no add-in exports a hotkey for this viewer. A non-null value is
            // the cross-domain wrapper, not the add-in's own object.
            return _hotKey;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only a non-null import gets wrapped. A missing hotkey handler stays null and is not
            // replaced by an empty wrapper.
            if (_hotKey != null)
                _hotKey = new CrossDomainHotKey<XpsRenderContext>(_hotKey);
        }

        #endregion
    }
}

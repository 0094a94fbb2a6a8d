using System.ComponentModel.Composition;

using Welletec.Pilot.PluginObjects.CrossDomainWrappers.HotKey;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер клавиатурной комбинации списка объектов
    /// </summary>
    [ImportPartDefinitionType]
    internal class ObjectsHotKeyImporter : IPartDefinitionImporter<IHotKey<ObjectsViewContext>>
    {
        /// <summary>
        /// Контекст, в котором была нажата клавиатурная комбинация
        /// </summary>
        [Import(typeof(IHotKey<ObjectsViewContext>), AllowDefault = true)]
        private IHotKey<ObjectsViewContext> _hotKey;

        #region Implementation of IPartDefinitionImporter<IHotKey<ObjectsViewContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IHotKey<ObjectsViewContext> GetImport()
        {
            // Returns null when no add-in exports this hotkey. Otherwise it returns the
            // cross-domain wrapper set in OnImportsSatisfied.
            return _hotKey;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has filled the field. Null is kept as is so callers can
            // tell that no hotkey handler exists.
            if (_hotKey != null)
                _hotKey = new CrossDomainHotKey<ObjectsViewContext>(_hotKey);
        }

        #endregion
    }
}

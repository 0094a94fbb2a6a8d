using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер контекстного меню элемента слоя.
    /// </summary>
    [ImportPartDefinitionType]
    internal class GraphicLayerElementContextMenuImporter : IPartDefinitionImporter<IMenu<GraphicLayerElementContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню.
        /// </summary>
        [Import(typeof(IMenu<GraphicLayerElementContext>), AllowDefault = true)]
        private IMenu<GraphicLayerElementContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<GraphicLayerElementContext>>

        /// <summary>
        /// Получить MEF - объект.
        /// </summary>
        /// <returns>Объект.</returns>
        public IMenu<GraphicLayerElementContext> GetImport()
        {
            // Returns null when no add-in exports this menu. After composition, a non-null value
            // is the cross-domain wrapper set in OnImportsSatisfied.
            return _menu;
        }

        #endregion

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only a non-null import gets wrapped. Null keeps meaning that no add-in supplied a
            // context menu for layer elements.
            if (_menu != null)
                _menu = new CrossDomainMenu<GraphicLayerElementContext>(_menu);
        }
    }
}

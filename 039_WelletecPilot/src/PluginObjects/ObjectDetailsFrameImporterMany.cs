using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер коллекции плагинов для реализации вкладки свойств объекта
    /// </summary>
    [ImportPartDefinitionType]
    internal class ObjectDetailsFrameImporterMany : IPartDefinitionImporterMany<IDocumentsExplorerDetailsViewProvider>
    {
        /// <summary>
        /// Коллекция импортированных реализаций панелей для вкладки свойств объекта
        /// </summary>
        [ImportMany(typeof(IDocumentsExplorerDetailsViewProvider))]
        private IEnumerable<IDocumentsExplorerDetailsViewProvider> _detailsViewProviders = Enumerable.Empty<IDocumentsExplorerDetailsViewProvider>();

        #region Implementation of IPartDefinitionImporterMany<IDocumentsExplorerDetailsViewProvider>

        /// <summary>
        /// Получить MEF - объекты
        /// </summary>
        /// <returns>Объекты</returns>
        public IEnumerable<IDocumentsExplorerDetailsViewProvider> GetImport()
        {
            // Returns the providers as a list made after composition. With no add-ins the result
            // is empty, not null.
            return _detailsViewProviders;
        }

        #endregion

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Turns the imported providers into a list once, so repeated enumeration by callers
            // yields the same instances in the same order. The null-conditional operator keeps a
            // null field null.
            _detailsViewProviders = _detailsViewProviders?.ToList();
        }
    }
}

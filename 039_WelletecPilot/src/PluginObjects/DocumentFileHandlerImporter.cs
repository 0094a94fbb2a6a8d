using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер обработчика файлов с объектов
    /// </summary>
    [ImportPartDefinitionType]
    internal class DocumentFileHandlerImporter : IPartDefinitionImporter<IDocumentFileHandler>
    {
        /// <summary>
        /// Обработчик файлов с объектов
        /// </summary>
        [Import(typeof(IDocumentFileHandler), AllowDefault = true)]
        private IDocumentFileHandler _DocumentFileHandler;

        #region Implementation of IPartDefinitionImporter<IDocumentFileHandler>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IDocumentFileHandler GetImport()
        {
            // Returns null when no add-in exports this handler, because the import allows a
            // default. The object is returned as MEF set it, without a wrapper.
            return _DocumentFileHandler;
        }

        #endregion

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            
        }
    }
}

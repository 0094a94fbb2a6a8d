/*
 * Saves a composed document into the project explorer: the received file path is wrapped as a
 * document with a null second value and handed to an import task that is then started.
 */
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.XpsMerger;

namespace Welletec.Pilot.Client.XpsMerger
{
    internal class ProjectExplorerDocumentReceiver : IComposedDocumentReceiver
    {
        private readonly IDialogService _dialogService;

        public ProjectExplorerDocumentReceiver(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }
        /// <summary>
        /// Caption shown for this destination, read from resources.
        /// </summary>
        public string Caption => Resources.SaveToProjectExplorer;        

        public void Receive(string filePath)
        {
            var documentInfo = new DocumentInfo(filePath, null);

            var importerTask = new DocumentImporterTask(documentInfo, _dialogService);
            importerTask.Start();
        }
    }
}

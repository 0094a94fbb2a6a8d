using System.IO;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsViewer.Properties;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Writes the host's document, with the saver's changes applied, to the file it was opened from
    /// or, for a converted file (an image or OXPS turned into another format) or when asked, to a
    /// file the user picks as XPS.
    /// </summary>
    public class FileSaveManager : IFileSaverManager
    {
        private const string XpsFilter = "XPS (*.xps)|*.xps";
        private readonly IFileSaver _fileSaver;
        private readonly ISavableContentHost _host;
        private readonly IDialogService _dialogService;

        public FileSaveManager(IFileSaver fileSaver, ISavableContentHost host, IDialogService dialogService)
        {
            _fileSaver = fileSaver;
            _host = host;
            _dialogService = dialogService;
        }

        public void SaveFile()
        {
            var filePath = _host.GetCurrentOpenedFile();
            if (_host.IsConvertedFile || string.IsNullOrEmpty(filePath))
            {
                SaveFileAs();
                return;
            }
            Save(filePath);
        }

        public void SaveFileAs()
        {
            var currentFile = _host.GetCurrentOpenedFile();
            var fileName = string.IsNullOrEmpty(currentFile) ? "document.xps" : Path.ChangeExtension(currentFile, ".xps");
            if (_dialogService.ShowSaveFileDialog(fileName, XpsFilter, out string filePath) != true)
                return;
            Save(filePath);
            _host.IsConvertedFile = false;
            _host.SetCurrentOpenedFile(filePath);
            _host.SetCurrentDocumentTitle(filePath);
        }

        public bool? CheckToSaveChanges()
        {
            if (_fileSaver == null || !_fileSaver.HasChanges)
                return true;
            var answer = _dialogService.AskToSaveChanges(Resources.ConfirmationToSaveChangesTitle, Resources.ConfirmationToSaveChangesMessage);
            if (answer == true)
                SaveFile();
            return answer;
        }

        private void Save(string filePath)
        {
            var context = _host.GetCompiledDocumentContext();
            var stream = context?.GetStream(DocumentUsageArea.Original);
            if (stream == null)
                return;
            stream.Position = 0;
            using (var file = File.Create(filePath))
            {
                stream.CopyTo(file);
            }
            _fileSaver?.Reset();
        }
    }
}

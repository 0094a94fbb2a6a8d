using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The view model whose open document the file save manager writes: its document with the
    /// pending changes applied, the file it came from and the window title naming it.
    /// </summary>
    public interface ISavableContentHost
    {
        bool IsConvertedFile { get; set; }
        DocumentContext GetCompiledDocumentContext();
        string GetCurrentOpenedFile();
        void SetCurrentOpenedFile(string filePath);
        void SetCurrentDocumentTitle(string filePath);
    }
}

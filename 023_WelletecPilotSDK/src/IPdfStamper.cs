using System.IO;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Adds a plug-in's stamps to PDF documents, in the viewer and when files are saved.
    /// </summary>
    public interface IPdfStamper
    {
        bool CanAddStamps(PdfDocumentContext context);
        void AddStamps(Stream stream, PdfStamperMode mode, PdfDocumentContext context);
        void OnStampPositionChanged(StampPositionArgs args);
    }
}

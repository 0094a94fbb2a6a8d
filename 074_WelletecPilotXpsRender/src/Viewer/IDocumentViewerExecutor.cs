/*
 * Declares the command surface a host uses to drive a document viewer. It exposes the
 * IDocumentViewer itself plus zoom, printing, annotation and PDF stamp visibility, render mode,
 * recognition and presentation-mode entry points.
 */
using System.Windows.Input;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.PdfStamps;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IDocumentViewerExecutor
    {
        IDocumentViewer DocumentViewer { get; }
        bool IsDocumentContextAvailable();
        void Print();
        /// <summary>
        /// Annotation enablement is read and written through a getter method and a setter method
        /// rather than through a property.
        /// </summary>
        bool GetAnnotationsEnabled();
        void SetAnnotationsEnabled(bool areAnnotationsEnabled);
        void SetPdfStampsVisibility(bool isVisible);
        void DecreaseZoom();
        void SetActualSize();
        void IncreaseZoom();
        void OnZoomChangedOccurred();
        ICommand ChangePreviewModeCommand { get; }
        ICommand RecognizeDocumentCommand { get; }
        RenderMode RenderMode { get; }
        bool SupportsRenderMode { get; }
        IAnnotationViewModel AnnotationViewModel { get; set; }
        IPdfStampsManager PdfStampsManager { get; }
        bool IsAnnotationVisible();
        void StartPresentationMode();
        /// <summary>
        /// The query that goes with StartPresentationMode, which callers can check first.
        /// </summary>
        bool CanStartPresentationMode();
    }
}

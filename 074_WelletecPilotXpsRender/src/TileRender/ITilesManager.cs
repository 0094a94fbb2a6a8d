using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public interface ITilesManager : IDisposable
    {
        int PageCount { get; }
        RenderMode RenderMode { get; set; }

        /// <summary>
        /// Version of cached layer visibility. It is changing every time you call ApplyLayers and SetLayersVisibleAsync.
        /// </summary>
        int LayersVersion { get; }

        /// <summary>
        /// Loads the page and returns its pixel size, which later calls can use.
        /// </summary>
        Task<(int width, int height)> LoadPage(int pageNumber, CancellationToken cancellationToken);
        (int width, int height) GetPageSize(int pageNumber);
        IReadOnlyList<(int width, int height)> GetPageSizes();
        /// <summary>
        /// isPrinting asks for print-quality rendering.
        /// </summary>
        BitmapSource GetPage(Tile page, bool isPrinting);
        /// <summary>
        /// dpi 96 matches WPF device-independent units, so the tile is 1:1 on screen.
        /// </summary>
        BitmapSource GetTile(Tile tile, CancellationToken cancellationToken, int dpi = 96, bool isPrinting = false);
        BitmapSource GetPrintTile(Tile tile, int dpi);
        /// <summary>
        /// x and y are in page coordinates; the flags may combine.
        /// </summary>
        HitTestResult HitTestText(int pageNumber, float x, float y);
        DocumentLink GetDocumentLink(int pageNumber, float x, float y);
        FZRectangle GetImageBounds(int pageNumber, float x, float y);
        BitmapSource GetImage(int pageNumber, float x, float y, FZRectangle crop);
        Quad2D[] GetSelectionQuads(int pageNumber, float x1, float y1, float x2, float y2);
        /// <summary>
        /// Returns the snapped quad and its endpoints a and b.
        /// </summary>
        Quad2D SnapSelection(int pageNumber, float x, float y, out Point2D a, out Point2D b);
        void CopySelection(int pageNumber, float x1, float y1, float x2, float y2);
        PageTable GetTableAt(int pageNumber, float x, float y);
        PageGeometry GetPageGeometry(int pageNumber);
        Quad2D[] GetAreaQuads(int pageNumber, FZRectangle area);
        void CopyArea(int pageNumber, FZRectangle area);
        Outline GetOutline();
        Task<IReadOnlyList<TextSearchResult>> SearchText(int pageNumber, string text, bool matchCase, bool matchWholeWord);
        Task<STextPage> LoadSTextPage(int pageNumber);
        RecognitionResult RecognizePageText(int pageNumber, string language, string dataDirectory, CancellationToken cancellationToken);
        IReadOnlyList<PdfAnnotation> GetAnnotations(int pageNumber);
        /// <summary>
        /// Returns false when the annotation is not found or cannot be moved.
        /// </summary>
        bool SetAnnotationPosition(int pageNumber, string annotId, double x, double y);
        bool DeleteAnnotation(int pageNumber, string annotId);
        /// <summary>
        /// Rotation in degrees from the page itself, to be added to view rotation.
        /// </summary>
        int GetPdfPageRotationAngle(int pageNumber);

        /// <summary>
        /// Get document layers with acroform fields
        /// </summary>
        /// <returns> Retuns read-only collection of layer info </returns>
        Task<IReadOnlyList<DocumentLayer>> GetLayersAsync();

        /// <summary>
        /// Change acroform fields visibility and render document page to image
        /// </summary>
        /// <param name="indexes"> Set's layer indexes collection that should be visible</param>
        /// <param name="visible"> True/False - show or hide selected layers </param>
        /// <returns> Retuns read-only collection of layer info </returns>
        Task<IReadOnlyList<DocumentLayer>> SetLayersVisibleAsync(IReadOnlyCollection<int> indexes, bool visible);

        /// <summary>
        /// Apply acroform fields visibility. Acroform fields paired with same id will have same value
        /// </summary>
        /// <param name="layers"> Set's layer indexes collection that should be visible</param>
        Task ApplyLayersAsync(IReadOnlyList<DocumentLayer> layers);
    }

    /// <summary>
    /// Native page handles with their parsed text, links and annotations; owners must free the
    /// pointers.
    /// </summary>
    internal struct NativePage
    {
        public IntPtr PagePtr;
        public IntPtr STextPagePtr;
        public STextPage STextPage;
        public IReadOnlyList<DocumentLink> Links;
        public List<PdfAnnotation> Annotations;
    }

}

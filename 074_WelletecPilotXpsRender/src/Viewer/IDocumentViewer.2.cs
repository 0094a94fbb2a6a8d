/*
 * Defines the document viewer contract. It is set up with a document context and a tiles manager,
 * then covers page navigation, zoom, scrolling, markup drawing modes, text and object selection,
 * and saving and restoring the view state. Hosts react through events for zoom, page, stroke,
 * selection, mouse and key changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.PdfStamps;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;


namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// Arrow style for markup lines, read and set through LineEndings and passed to both
    /// ChangeDrawingPanelState overloads.
    /// </summary>
    public enum LineEndingType
    {
        None,
        LeftArrow,
        RightArrow,
        Both
    }

    public interface IDocumentViewer
    {
        /// <summary>
        /// Takes the context and the tiles manager in one call; the interface has no separate
        /// setter for either, unlike the text selection behavior and the stamp adorner manager.
        /// </summary>
        void Init(DocumentContext context, ITilesManager tilesManager);
        ITilesManager TilesManager { get; }
        ITextSelectionBehavior TextSelectionBehavior { get; }
        void SetTextSelectionBehavior(ITextSelectionBehavior textSelectionBehavior);
        void SetStampAdornerManager(IPdfStampsAdornerManager adornerManager);
        void GoToPage(int pageNumber);
        void FitToMaxPagesAcross();
        void ZoomFit(int pageToFit);
        void PreviewFit();
        /// <summary>
        /// Uses RoutedEventHandler, while every other event here uses an EventHandler type.
        /// </summary>
        event RoutedEventHandler ZoomChanged;
        double Zoom { get; set; }
        double PluginZoomScale { get; set; }
        void IncreaseZoom();
        void DecreaseZoom();
        event EventHandler<AddedPathEventArgs> StrokeAdded;
        event EventHandler<DocumentViewerStatesChangedEventArgs> StatesChanged;
        event EventHandler EscapeChanged;
        event EventHandler DeletePressed;
        event EventHandler MouseDownOutside;
        event EventHandler PageChanged;
        event EventHandler<MouseButtonEventArgs> MouseDownChanged;
        RenderMode RenderMode { get; set; }
        bool ShowPageBorders { get; set; }
        int ViewPageNumber { get; set; }
        int PageCount { get; }
        bool CanCreateTextDecorationMarkup { get; }
        ScrollViewer DocumentScrollViewer { get; }
        ScaleTransform ScaleTransform { get; set; }
        ReadOnlyCollection<DocumentPageView> PageViews { get; }
        Point GetMousePosition();
        DocumentPageView GetPageView(Point mousePosition);
        Point TranslatePoint(Point point, UIElement relativeTo);
        bool IsSelectModeEnabled { get; set; }
        /// <summary>
        /// The red pencil, line and figure modes have read-only flags and change only through their
        /// Enable and Disable methods, which take an optional type id; the note and calculation
        /// modes below are set directly.
        /// </summary>
        bool IsRedPencilModeEnabled { get; }
        void EnableRedPencilMode(int? typeId);
        void DisableRedPencilMode();
        bool IsRedPencilLineModeEnabled { get; }
        void EnableRedPencilLineMode(int? typeId);
        void DisableRedPencilLineMode();
        bool IsRedFigureModeEnabled { get; }
        void EnableRedFigureMode(int? typeId);
        void DisableRedFigureMode();
        bool IsTextNoteModeEnabled { get; set; }
        bool IsTextStickyNoteModeEnabled { get; set; }
        bool IsLengthCalculationModeEnabled { get; set;}
        bool IsAreaCalculationModeEnabled { get; set; }
        bool IsChainCalculationModeEnabled { get; set; }
        bool IsAreaCompareDrawing { get; set; }
        LineEndingType LineEndings { get; set; }
        Color MarkupStrokeColor { get; set; }
        int MarkupStrokeThickness { get; set; }
        GeometryKind DrawingMode { get; set; }
        /// <summary>
        /// The long overload also sets straight-line mode, visibility and an optional type id; the
        /// short one changes only the line ending and the colour.
        /// </summary>
        void ChangeDrawingPanelState(bool isStraightLine, bool visibility, LineEndingType lineEndingType, Color color, int? typeId);
        void ChangeDrawingPanelState(LineEndingType lineEndingType, Color color);
        Adorner GetRedPencilAdorner(int pageNumber);
        ScrollBar GetVerticalScrollBar();
        ScrollBar GetHorizontalScrollBar();
        double GetDocumentHeight();
        double GetDocumentWidth();
        double GetVerticalPageSpacing();
        System.Collections.Generic.List<double> GetPagesHeight();
        void UpdateTiles(bool needToDeleteOldTiles = false);
        void FitToWidthCustom();
        void FitToHeightCustom();
        void DropCommands();
        void ClearAndRemovePageAdorner();
        /// <summary>
        /// There are two ScrollToPoint overloads: this one takes a justScroll flag, and the other
        /// takes a page index with a point named as a position difference.
        /// </summary>
        void ScrollToPoint(Point point, bool justScroll);
        void ScrollTo(int pageIndex, double x, double y);
        /// <summary>
        /// Same as the three-argument overload, plus a vertical fraction.
        /// </summary>
        void ScrollTo(int pageIndex, double x, double y, double verticalFraction);
        /// <summary>
        /// Returns a ViewState that RestoreViewState accepts, so callers can save a view and return
        /// to it later.
        /// </summary>
        ViewState CaptureViewState();
        void RestoreViewState(ViewState state);
        void ZoomToGraphicElement(GraphicLayerElementAdorner graphicElement);
        void ZoomToAnnotation(IAnnotationAdornerHelper annotationAdorner, AnnotationContainer annotation);
        void ScrollToPoint(Point diffPositionPoint, int pageIndex);
        void AppendLog(string log);
        void ClearLog();
        void CopySelectedText();
        bool IsTextSelected();
        /// <summary>
        /// Try pattern: the bool reports whether an image selection exists, and the out values give
        /// its page and area.
        /// </summary>
        bool TryGetImageSelection(out int pageIndex, out FZRectangle area);
        void SelectTextInArea(int pageIndex, FZRectangle area);
        /// <summary>
        /// Same Try pattern for a table; SelectTable accepts the same page index and PageTable.
        /// </summary>
        bool TryGetTableSelection(out int pageIndex, out PageTable table);
        void SelectTable(int pageIndex, PageTable table);
        event EventHandler ObjectSelectionChanged;
        void OnAnnotationRemoved(Guid annotationId);
        /// <summary>
        /// Focusable, Focus and TranslatePoint match UIElement members, so a UIElement-derived
        /// class can satisfy them with the members it inherits.
        /// </summary>
        bool Focusable { get; set; }
        bool Focus();
        void GoToPageAndScroll(int pageIndex, double x, double y);
    }
}

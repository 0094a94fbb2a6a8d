/*
 * Hosts one AnnotationSticker as the only visual child of an adorner over a DocumentPageView. The
 * sticker is sized to the page view through bindings, and its X and Y are mirrored into dependency
 * properties. The constructor gives the sticker a clone of the annotation and sets its read-only
 * and move flags from IAnnotationAccess. Sticker events are re-raised as this adorner's own
 * events. For text sticky notes, InitParametersFromAnnotation either refreshes an entry in the
 * annotation service store or, in turbo mode, binds QuadsControl so that the note's quads are
 * added once the page's quads control appears. Selecting a sticker lifts its adorner to the top of
 * the adorner layer and deselects sibling adorners, and any scroll of the parent ScrollViewer
 * closes the sticker's popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Sticker;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using log4net;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Adorners
{
    public class AnnotationAdorner : Adorner, IDisposable, IBaseAdorner, IAccessChangedListener, IMarkupAnnotationAdorner, IXpsAnnotationAdorner
    {
        private static readonly ILog Logger = LogManager.GetLogger("AnnotationAdorner");
        private readonly IAnnotationAccess _access;
        private readonly AnnotationServiceHelper _serviceHelper;
        /// <summary>
        /// Stays null when the page view has no paginator; members that check it return early,
        /// false, zero or an empty id in that case.
        /// </summary>
        internal readonly AnnotationSticker _annotationSticker;
        /// <summary>
        /// Looked up once in the constructor and kept so that Dispose unhooks the same instance it
        /// subscribed to.
        /// </summary>
        internal readonly ScrollViewer _parentScrollViewer;
        /// <summary>
        /// Caller's move permission; it is combined with the access placement check whenever
        /// CanMove is recomputed, in the constructor and in InvalidateAccess.
        /// </summary>
        private readonly bool _canMove;
        /// <summary>
        /// Chooses the quads-control path instead of the annotation store in
        /// InitParametersFromAnnotation.
        /// </summary>
        private readonly bool _turboMode;
        /// <summary>
        /// Mirrors the sticker's X through the binding set in the constructor; the
        /// graphic-annotation size calculation reads it.
        /// </summary>
        public static readonly DependencyProperty AnnotationPositionXProperty =
            DependencyProperty.Register("AnnotationPositionX", typeof(double), typeof(AnnotationAdorner), new PropertyMetadata((double)0));
        public static readonly DependencyProperty AnnotationPositionYProperty =
            DependencyProperty.Register("AnnotationPositionY", typeof(double), typeof(AnnotationAdorner), new PropertyMetadata((double)0));
        /// <summary>
        /// Set only by the turbo-mode binding to the page view; QuadsControlSet reacts to each new
        /// value.
        /// </summary>
        public static readonly DependencyProperty QuadsControlProperty =
            DependencyProperty.Register("QuadsControl", typeof(Canvas), typeof(AnnotationAdorner), new PropertyMetadata(null, QuadsControlSet));
        /// <summary>
        /// Raised both when the sticker asks for deletion and from Hide, with this adorner as
        /// sender.
        /// </summary>
        public event EventHandler RequestDeleteNote;
        public event EventHandler<AnnotationChangedArgs> MarkupChanged;
        public event EventHandler<AnnotationChangedArgs> DragDelta;

        /// <summary>
        /// Reads through to the sticker, which the constructor gives a clone of the caller's
        /// annotation rather than the original.
        /// </summary>
        public AnnotationContainerWithAttributes Annotation => _annotationSticker?.Annotation;

        public DocumentPageView PageView { get; }

        public bool IsGraphicNote { get; }

        public bool IsAdornerLoaded => _annotationSticker != null && _annotationSticker.IsLoaded;

        public bool IsNewUnsaved => _annotationSticker?.IsNewUnsaved ?? false;

        public bool IsInEditMode => _annotationSticker.IsEditMode;

        public Guid AnnotationId => Annotation?.Id ?? Guid.Empty;

        public int MarkupId => _annotationSticker?.MarkupId ?? 0;

        /// <summary>
        /// Returns the thumb's rectangle at the sticker's X and Y only when the thumb is not
        /// visible to the user inside Parent; null means no scrolling is needed.
        /// </summary>
        public Rect? ScrollTargetRect
        {
            get
            {
                if (!LayoutHelper.IsUserVisible(_annotationSticker.MarkupThumb, Parent, true))
                {
                    return new Rect(_annotationSticker.X, _annotationSticker.Y, _annotationSticker.MarkupThumb.ActualWidth, _annotationSticker.MarkupThumb.ActualHeight);
                }

                return null;
            }
        }

        public double AnnotationPositionX
        {
            get => (double)GetValue(AnnotationPositionXProperty);
            set => SetValue(AnnotationPositionXProperty, value);
        }

        public double AnnotationPositionY
        {
            get => (double)GetValue(AnnotationPositionYProperty);
            set => SetValue(AnnotationPositionYProperty, value);
        }

        public Canvas QuadsControl
        {
            get => (Canvas)GetValue(QuadsControlProperty);
            set => SetValue(QuadsControlProperty, value);
        }

        /// <summary>
        /// One visual child, the sticker, matching GetVisualChild index 0; none without a paginator.
        /// </summary>
        protected override int VisualChildrenCount => _annotationSticker != null ? 1 : 0;

        /// <summary>
        /// When the page view has no paginator it returns at once, leaving PageView unset, no
        /// sticker, no bindings, and AdornerWidth and AdornerHeight at 0.
        /// </summary>
        public AnnotationAdorner(DocumentPageView pageView, AnnotationContainer markupContainer, AnnotationContainerWithAttributes annotation,
            AnnotationsListContextMenuDirector contextMenuDecorator, IAnnotationAccess access, IAnnotationProxy annotationProxy, bool isGraphicNote,
            AnnotationServiceHelper serviceHelper, bool canMove = true, bool turboMode = false) : base(pageView)
        {
            if (pageView.DocumentPaginator == null)
            {
                return;
            }

            PageView = pageView;
            _access = access;
            _serviceHelper = serviceHelper;
            _canMove = canMove;
            _turboMode = turboMode;
            // The sticker receives the paginator's page size for this page number and a clone of
            // the annotation.
            _annotationSticker = new AnnotationSticker(markupContainer.Id, annotation.Clone(), pageView.DocumentPaginator.GetPage(pageView.PageNumber).Size, annotationProxy, contextMenuDecorator.CommandHelper);
            IsGraphicNote = isGraphicNote;

            // Registers the sticker as a visual child; VisualChildrenCount and GetVisualChild
            // expose it at index 0.
            AddVisualChild(_annotationSticker);

            _annotationSticker.SelectedChanged += StickerIsSelectedChanged;
            _annotationSticker.IsReadOnly = !_access.CanEditObject();
            _annotationSticker.CanMove = canMove && _access.CanEditPlacement();

            // The same exact kind string gates the store and turbo-mode handling in
            // InitParametersFromAnnotation.
            if (markupContainer.Kind == "TextStickyNote")
            {
                _annotationSticker.IsStickyNote = true;
            }

            // Width and height follow the page view, so the sticker covers the whole page area.
            var widthBinding = new Binding("ActualWidth") { Source = pageView };
            _annotationSticker.SetBinding(WidthProperty, widthBinding);
            var heightBinding = new Binding("ActualHeight") { Source = pageView };
            _annotationSticker.SetBinding(HeightProperty, heightBinding);
            // These bindings are set before the geometry calculation below, so the translate there
            // uses the sticker's current X and Y.
            var annotationPositionXBinding = new Binding("X") { Source = _annotationSticker };
            SetBinding(AnnotationPositionXProperty, annotationPositionXBinding);
            var annotationPositionYBinding = new Binding("Y") { Source = _annotationSticker };
            SetBinding(AnnotationPositionYProperty, annotationPositionYBinding);

            InitParametersFromAnnotation(annotation);

            _annotationSticker.DragDelta += AnnotationStickerOnDragDelta;
            _annotationSticker.MarkupChanged += StickerOnMarkupChanged;
            _annotationSticker.RequestDeleteNote += StickerRequestDeleteNote;

            // Graphic notes are sized from their flattened path bounds plus 5; a path 100 by 40
            // gives 105 by 45, because the translate moves the bounds without changing their size.
            // CloneCurrentValue keeps the sticker's own geometry untouched when Transform is set.
            if (_annotationSticker.IsGraphicAnnotation)
            {
                var geometry = _annotationSticker.AnnotationGeometryContainer.Path.Data.CloneCurrentValue();
                geometry.Transform = new TranslateTransform(AnnotationPositionX, AnnotationPositionY);
                geometry = geometry.GetFlattenedPathGeometry();

                AdornerWidth = geometry.Bounds.Width + 5;
                AdornerHeight = geometry.Bounds.Height + 5;
            }
            else
            {
                AdornerWidth = 20;
                AdornerHeight = 10;
            }

            // The handler removes itself after its first run, so AdornerLoaded fires once.
            _annotationSticker.Loaded += AnnotationStickerOnLoaded;

            // Searches the ancestors of the adorned page view.
            _parentScrollViewer = LayoutHelper.FindParent<ScrollViewer>(AdornedElement);
            if (_parentScrollViewer != null)
            {
                _parentScrollViewer.ScrollChanged += ParentScrollChanged;
            }
        }

        private void AnnotationStickerOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            AdornerLoaded?.Invoke(this, EventArgs.Empty);
            _annotationSticker.Loaded -= AnnotationStickerOnLoaded;
        }

        private void AnnotationStickerOnDragDelta(object sender, EventArgs eventArgs)
        {
            DragDelta?.Invoke(sender, new AnnotationChangedArgs(Annotation));
        }

        /// <summary>
        /// A settable delegate, not an event: assigning it replaces any handler set before.
        /// </summary>
        public EventHandler AdornerLoaded { get; set; }

        public double AdornerWidth { get; }

        public double AdornerHeight { get; }

        /// <summary>
        /// Re-applies the annotation to the sticker and repeats the sticky-note store or quads
        /// handling.
        /// </summary>
        public void Update(AnnotationContainerWithAttributes annotation)
        {
            InitParametersFromAnnotation(annotation);
        }

        public void Dispose()
        {
            if (_annotationSticker == null)
            {
                Logger.Warn("_annotationSticker == null");
                return;
            }

            if (_parentScrollViewer != null)
            {
                _parentScrollViewer.ScrollChanged -= ParentScrollChanged;
            }
            _annotationSticker.MarkupChanged -= StickerOnMarkupChanged;
            _annotationSticker.RequestDeleteNote -= StickerRequestDeleteNote;
            _annotationSticker.SelectedChanged -= StickerIsSelectedChanged;
        }

        /// <summary>
        /// Selects before opening the popup, so StickerIsSelectedChanged has already deselected the
        /// other adorners.
        /// </summary>
        public void StartEditing(bool isNewAnnotation)
        {
            if (_annotationSticker == null)
            {
                return;
            }
            _annotationSticker.IsSelected = true;
            _annotationSticker.OpenPopup();
        }

        public void Select(bool openSticker, bool goToEditMode)
        {
            Select();
        }

        public void Select()
        {
            if (_annotationSticker == null)
            {
                return;
            }
            _annotationSticker.IsSelected = true;
        }

        public bool IsSelected()
        {
            return _annotationSticker?.IsSelected ?? false;
        }

        public void Unselect()
        {
            if (_annotationSticker == null)
            {
                return;
            }
            _annotationSticker.IsSelected = false;
        }

        /// <summary>
        /// Places the sticker at the origin with its desired size and returns the offered size
        /// unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _annotationSticker?.Arrange(new Rect(new Point(), _annotationSticker.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return _annotationSticker;
            }

            return base.GetVisualChild(index);
        }

        /// <summary>
        /// A sticker under the mouse keeps its selection, so a sibling's selection does not
        /// deselect it while the user points at it.
        /// </summary>
        public void Deselect()
        {
            if (_annotationSticker.IsMouseOver)
            {
                return;
            }
            _annotationSticker.IsSelected = false;
        }



        /// <summary>
        /// Acts only when a sticker becomes selected while this adorner has a parent.
        /// </summary>
        private void StickerIsSelectedChanged(object sender, EventArgs e)
        {
            var sticker = sender as AnnotationSticker;
            if (sticker == null || !sticker.IsSelected || Parent == null)
            {
                return;
            }

            if (sticker.IsSelected)
            {
                // Removing and re-adding puts this adorner last in the layer, so it draws above
                // the other adorners.
                var layer = LayoutHelper.FindParent<AdornerLayer>(sticker);
                layer.Remove(this);
                layer.Add(this);
            }

            // Deselects every other AnnotationAdorner under the same parent; children of other
            // types are skipped.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(Parent); i++)
            {
                var chld = VisualTreeHelper.GetChild(Parent, i) as AnnotationAdorner;
                if (chld != this && chld != null)
                {
                    chld.Deselect();
                }
            }
        }

        /// <summary>
        /// Re-raises with this adorner, not the sticker, as sender.
        /// </summary>
        private void StickerOnMarkupChanged(object sender, AnnotationChangedArgs e)
        {
            if (MarkupChanged != null)
            {
                MarkupChanged.Invoke(this, e);
            }
        }

        private void StickerRequestDeleteNote(object sender, EventArgs e)
        {
            RequestDeleteNote?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Always updates the sticker; the rest runs only for text sticky notes when a service
        /// helper is present and its service has started. Turbo mode returns before touching the
        /// store. Otherwise the old store entry is deleted and a new one is added only if the note
        /// has fixed text ranges, so a note without ranges ends up with no store entry.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void InitParametersFromAnnotation(AnnotationContainerWithAttributes annotation)
        {
            _annotationSticker.Update(annotation);

            if (_serviceHelper != null && _annotationSticker.Markup.Kind == "TextStickyNote" && _serviceHelper.IsAnnotationServiceStarted)
            {
                if (_turboMode)
                {
                    AddTextStickyNoteInTurboMode();
                    return;
                }

                var fixedRanges = _annotationSticker.Markup.ReadData<TextStickyNoteData>().GetFixedTextRange(_annotationSticker.Markup.PageNumber);
                // A repeated update replaces the store entry with the same id.
                _serviceHelper.GetStore().DeleteAnnotation(annotation.Id);
                if (fixedRanges.Any())
                {
                    var annot = AnnotationsHelper.CreateObsolateTextStickyNote(annotation.Id, fixedRanges);
                    _serviceHelper.GetStore().AddAnnotation(annot);
                }
            }
        }

        /// <summary>
        /// Binds to the attached AnnotationQuadsControlProperty of the page view; each new control
        /// it yields triggers QuadsControlSet.
        /// </summary>
        private void AddTextStickyNoteInTurboMode()
        {
            var binding = new Binding
            {
                Path = new PropertyPath(AnnotationQuadsControl.AnnotationQuadsControlProperty),
                Source = PageView
            };
            SetBinding(QuadsControlProperty, binding);
        }

        /// <summary>
        /// Values that are not an AnnotationQuadsControl, null included, are ignored.
        /// </summary>
        private static void QuadsControlSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = (AnnotationAdorner)d;
            if (!(e.NewValue is AnnotationQuadsControl quadsControl))
                return;
            
            AddTextStickyNoteInTurboModeCore(adorner.PageView.PageNumber, quadsControl, adorner._annotationSticker.Markup);
        }

        /// <summary>
        /// The range for this page is a comma-separated list of invariant-culture numbers. Tokens
        /// that fail to parse are dropped, and each group of four values becomes one quad. For
        /// example, "1,2,3,4,5,6,7,8" gives two calls, (1,2,3,4) and (5,6,7,8); "1,2,x,3,4" gives
        /// one call, (1,2,3,4); "1,2,3" gives none.
        /// </summary>
        private static async Task AddTextStickyNoteInTurboModeCore(int pageNumber, AnnotationQuadsControl quadsControl, AnnotationContainer annotation)
        {
            // The lookup key is the page view's page number, while the ranges are built from the
            // markup's own page number.
            if (annotation.ReadData<TextStickyNoteData>().GetFixedTextRange(annotation.PageNumber).TryGetValue(pageNumber, out var textRange))
            {
                var coords = new List<double>();
                foreach (var trRange in textRange.Split(','))
                {
                    if (Double.TryParse(trRange, NumberStyles.Number, CultureInfo.InvariantCulture, out var val))
                    {
                        coords.Add(val);
                    }
                    
                }

                if (coords.Count % 4 == 0)
                {
                    for (var i = 0; i < coords.Count / 4; i++)
                    {
                        // Quads are added one at a time, in order, each awaited before the next.
                        await quadsControl.AddTextNote(annotation.AnnotationId,
                            coords[i * 4],
                            coords[1 + i * 4],
                            coords[2 + i * 4],
                            coords[3 + i * 4]);
                    }
                }
            }
        }

        /// <summary>
        /// Any scroll closes the sticker's popup.
        /// </summary>
        private void ParentScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _annotationSticker.IsOpen = false;
        }

        public void Drag(DragDeltaEventArgs dragDeltaEventArgs)
        {
            _annotationSticker.Drag(dragDeltaEventArgs);
        }

        public void BoundAdornerDragCompleted(DragCompletedEventArgs e)
        {
            _annotationSticker.BoundAdornerDragCompleted(e);
        }

        /// <summary>
        /// Recomputes both flags by the same rule as the constructor after access rights change.
        /// </summary>
        public void InvalidateAccess()
        {
            _annotationSticker.IsReadOnly = !_access.CanEditObject();
            _annotationSticker.CanMove = _canMove && _access.CanEditPlacement();
        }

        /// <summary>
        /// Does not hide anything itself; it raises RequestDeleteNote, the same as the sticker's
        /// delete request.
        /// </summary>
        public void Hide()
        {
            RequestDeleteNote?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Hosts a RedPencilObjectControl that draws a pencil annotation over a document page, and links it
 * to the annotation's data, the user's access rights and an optional text note. The constructor
 * and Update read PencilData from the annotation and build its geometry at the stored position.
 * They then push the path, top-left corner, geometry kind and control points into the control.
 * Selection, drag and positioning-complete events from the control and its three hot points are
 * raised again with this adorner as the sender. Placement-edit rights set the read-only state at
 * construction and again in InvalidateAccess. The control is created only when the page has a
 * paginator; otherwise VisualChildrenCount reports no child.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using Welletec.Pilot.XpsRender.Signatures;
using DragDeltaEventArgs = System.Windows.Controls.Primitives.DragDeltaEventArgs;

namespace Welletec.Pilot.XpsRender.Adorners
{
    public class RedPencilObjectAdorner : Adorner, IBaseAdorner, IAccessChangedListener, IMarkupAnnotationAdorner, IXpsAnnotationAdorner
    {
        private readonly Action<AnnotationContainerWithAttributes> _saveAction;
        /// <summary>
        /// Optional note adorner: a non-null value tells the control that a text note is attached,
        /// and the control's RequestHideNote event hides it.
        /// </summary>
        private AnnotationAdorner _textNoteAdorner;


        public event EventHandler<SelectedRedPencilArgs> ItemSelected;

        public event EventHandler<AnnotationChangedArgs> PositioningCompleted;

        public event EventHandler<SelectedRedPencilArgs> DragDelta;

        public Action<AnnotationContainerWithAttributes> SaveAction => _saveAction;

        public ScaleTransform RedPencilScaleTransform => _redPencilObjectControl.RedPencilScaleTransform;

        private readonly RedPencilObjectControl _redPencilObjectControl;

        public AnnotationContainerWithAttributes Annotation { get; private set; }

        /// <summary>
        /// False when no control was created.
        /// </summary>
        public bool IsSelected => _redPencilObjectControl != null && _redPencilObjectControl.IsSelected;

        public bool IsHighlighted
        {
            get => _redPencilObjectControl != null && _redPencilObjectControl.IsHighlighted;
            set => _redPencilObjectControl.IsHighlighted = value;
        }

        /// <summary>
        /// Fixed at construction from the placement-edit rights; InvalidateAccess refreshes
        /// IsReadOnly but leaves IsMine unchanged.
        /// </summary>
        public bool IsMine { get; }

        public bool IsReadOnly { get; private set; }

        public DocumentPageView PageView { get; }

        public IAnnotationAccess Access { get; }


        public RedPencilObjectAdorner(DocumentPageView adornedElement, Path path,
            AnnotationContainer markupContainer, AnnotationContainerWithAttributes annotation,
            Action<AnnotationContainerWithAttributes> saveAction, IAnnotationAccess access,
            int counter, AnnotationCommandsHelper commandsHelper, AnnotationAdorner textNoteAdorner)
            : base(adornedElement)
        {
            _saveAction = saveAction;
            PageView = adornedElement;
            Access = access;

            IsMine = access.CanEditPlacement();

            // Read-only starts as the inverse of IsMine and is handed to the control when the
            // control is created.
            IsReadOnly = !IsMine;

            // Access, IsMine and IsReadOnly are assigned before this check, so they hold values
            // even when no control is created.
            if (adornedElement?.DocumentPaginator == null)
            {
                return;
            }

            var pageSize = PageView.DocumentPaginator.GetPage(PageView.PageNumber).Size;

            // The control receives the paginator's page size, the annotation id, whether a note is
            // attached and the commands helper; Counter is passed through as given.
            _redPencilObjectControl = new RedPencilObjectControl(pageSize, annotation.Id, textNoteAdorner != null, commandsHelper)
            {
                IsReadOnly = IsReadOnly,
                Counter = counter
            };
            _redPencilObjectControl.ItemSelected += RaiseItemSelected;

            // This has to run after the control exists, because it writes the path and position
            // into the control; it also assigns Annotation.
            InitParametersFromAnnotation(annotation);

            _textNoteAdorner = textNoteAdorner;
            AddVisualChild(_redPencilObjectControl);
            _redPencilObjectControl.PositioningComplete += OnRedPencilObjectControlPositioningComplete;
            _redPencilObjectControl.DragDelta += OnRedPencilObjectControlDragDelta;
            // Drags of the body and of each of the three hot points all go to one handler, which
            // raises a single DragDelta event.
            _redPencilObjectControl.middleHotPoint.DragDelta += OnRedPencilObjectControlDragDelta;
            _redPencilObjectControl.startHotPoint.DragDelta += OnRedPencilObjectControlDragDelta;
            _redPencilObjectControl.endHotPoint.DragDelta += OnRedPencilObjectControlDragDelta;

            var widthBinding = new Binding("ActualWidth") { Source = adornedElement };
            _redPencilObjectControl.SetBinding(WidthProperty, widthBinding);
            var heightBinding = new Binding("ActualHeight") { Source = adornedElement };
            _redPencilObjectControl.SetBinding(HeightProperty, heightBinding);
            // The size comes from the path the control now holds. A current-value clone is taken
            // so the transform doesn't touch the displayed geometry, then shifted to the control's
            // X/Y and flattened. Bounds of 120x40, for example, give AdornerWidth 125 and
            // AdornerHeight 45; the translation moves the bounds without changing their size.
            var pathCopy = Path.Data.CloneCurrentValue();
            pathCopy.Transform = new TranslateTransform(RedPencilPositionX, RedPencilPositionY);
            pathCopy = pathCopy.GetFlattenedPathGeometry();
            AdornerWidth = pathCopy.Bounds.Width + 5;
            AdornerHeight = pathCopy.Bounds.Height + 5;
            // AdornerLoaded is raised only on the control's first Loaded, because the handler then
            // detaches itself.
            _redPencilObjectControl.Loaded += RedPencilObjectControlOnLoaded;
            _redPencilObjectControl.RequestHideNote += RequestHideNote;
        }

        /// <summary>
        /// Always 0 for this adorner.
        /// </summary>
        public int MarkupId => 0;

        public AnnotationAdorner TextNoteAdorner
        {
            get => _textNoteAdorner;
            set
            {
                _textNoteAdorner = value;
                // The setter also updates the control's TextNoteAdded flag; the constructor sets
                // that flag instead through the control's constructor argument.
                _redPencilObjectControl.TextNoteAdded = value != null;
            }
        }

        private void RequestHideNote(object sender, EventArgs e)
        {
            _textNoteAdorner?.Hide();
        }

        /// <summary>
        /// Reapplies the geometry, position, kind and control points of a changed annotation to the
        /// existing control.
        /// </summary>
        public void Update(AnnotationContainerWithAttributes annotation)
        {
            InitParametersFromAnnotation(annotation);
        }

        private void InitParametersFromAnnotation(AnnotationContainerWithAttributes annotation)
        {
            Annotation = annotation;
            var pencilData = annotation.Annotation.ReadData<PencilData>();
            // The geometry is built at the position stored on the annotation, so the control's X
            // and Y become the left and top of the geometry's bounds.
            var path = pencilData.GetGeometry(annotation.Annotation.GetPosition());
            _redPencilObjectControl.InitPath(path);
            _redPencilObjectControl.X = path.Data.Bounds.Left;
            _redPencilObjectControl.Y = path.Data.Bounds.Top;
            _redPencilObjectControl.GeometryKind = pencilData.GeometryKind;
            _redPencilObjectControl.SetControlPointCoordinates(path.Data);
        }

        private void RedPencilObjectControlOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            AdornerLoaded?.Invoke(this, EventArgs.Empty);
            _redPencilObjectControl.Loaded -= RedPencilObjectControlOnLoaded;
        }

        public EventHandler AdornerLoaded { get; set; }

        public double AdornerWidth { get; }
        public double AdornerHeight { get; }
        public bool IsAdornerLoaded => _redPencilObjectControl != null && _redPencilObjectControl.IsLoaded;
        /// <summary>
        /// This adorner always reports false here and for IsInEditMode.
        /// </summary>
        public bool IsNewUnsaved => false;

        /// <summary>
        /// Guid.Empty when either the container or its inner annotation is null.
        /// </summary>
        public Guid AnnotationId => Annotation?.Annotation?.AnnotationId ?? Guid.Empty;

        public void Select(bool openSticker, bool goToEditMode)
        {
            // Selects by passing true to the control; SelectWithoutChangingGridBoolean makes the
            // same call with false.
            _redPencilObjectControl.Select(true);
        }

        public void Unselect()
        {
            _redPencilObjectControl.Unselect();
        }

        /// <summary>
        /// Starts at the control's X/Y and takes the rendered size of its path thumb, so the
        /// rectangle is zero-sized until the thumb has been laid out.
        /// </summary>
        public Rect? ScrollTargetRect => 
            new Rect(_redPencilObjectControl.X, _redPencilObjectControl.Y, _redPencilObjectControl.pathThumb.ActualWidth, 
                _redPencilObjectControl.pathThumb.ActualHeight);

        public bool IsInEditMode => false;

        public double RedPencilPositionX
        {
            get => _redPencilObjectControl.X;

            set { _redPencilObjectControl.X = value; }
        }

        public int PageNumber
        {
            get
            {
                var view = AdornedElement as DocumentPageView;
                return view?.PageNumber ?? 0;
            }
        }

        public double RedPencilPositionY
        {
            get => _redPencilObjectControl.Y;
            set { _redPencilObjectControl.Y = value; }
        }

        public Path Path => _redPencilObjectControl.Path;

        public void SetPath(Path path)
        {
            _redPencilObjectControl.UpdatePath(path);
        }

        public void SelectWithoutChangingGridBoolean()
        {
            _redPencilObjectControl.Select(false);
        }

        public void SelectFromTextDescription()
        {
            _redPencilObjectControl.SelectFromTextDescription();
        }

        private void OnRedPencilObjectControlPositioningComplete(object sender, EventArgs e)
        {
            PositioningCompleted?.Invoke(this, new AnnotationChangedArgs(Annotation));
        }

        private void RaiseItemSelected(object sender, SelectedRedPencilArgs e)
        {
            // Wraps the control's arguments again so that subscribers see this adorner as Adorner;
            // the group flag is kept as it was.
            if (ItemSelected != null) ItemSelected(this, new SelectedRedPencilArgs(this, e.OtherAdornersInGroup));
        }

        private void OnRedPencilObjectControlDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Drags always report false for the group flag.
            if (DragDelta != null) DragDelta(this, new SelectedRedPencilArgs(this, false));
        }

        /// <summary>
        /// Translating the origin into the adorned element's own coordinates gives (0,0), so the
        /// control covers the page from its top-left corner at its desired size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Point point = new Point();
            point = AdornedElement.TranslatePoint(point, AdornedElement);
            _redPencilObjectControl?.Arrange(new Rect(point, _redPencilObjectControl.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return index == 0 ? _redPencilObjectControl : base.GetVisualChild(index);
        }

        /// <summary>
        /// No child when the constructor returned before creating the control.
        /// </summary>
        protected override int VisualChildrenCount => _redPencilObjectControl != null ? 1 : 0;

        public double PathWidth => _redPencilObjectControl.pathThumb.ActualWidth;

        public double PathHeight => _redPencilObjectControl.pathThumb.ActualHeight;

        public void Drag(DragDeltaEventArgs dragDeltaEventArgs)
        {
            _redPencilObjectControl.Drag(dragDeltaEventArgs);
        }

        public Brush GetDefaultStroke()
        {
            return _redPencilObjectControl.DefaultBrush;
        }

        /// <summary>
        /// Recomputes the read-only state from the current placement-edit rights and pushes it to
        /// the control.
        /// </summary>
        public void InvalidateAccess()
        {
            IsReadOnly = !Access.CanEditPlacement();
            if (_redPencilObjectControl != null)
            {
                _redPencilObjectControl.IsReadOnly = IsReadOnly;
            }
        }
    }

    /// <summary>
    /// Event data naming the adorner that raised a selection or drag and whether other adorners
    /// share its group; Adorner is fixed when the object is built, while OtherAdornersInGroup can
    /// be reassigned.
    /// </summary>
    public class SelectedRedPencilArgs : EventArgs
    {
        public RedPencilObjectAdorner Adorner { get; private set; }
        public bool OtherAdornersInGroup { get; set; }

        public SelectedRedPencilArgs(RedPencilObjectAdorner adorner, bool otherAdornersInGroup)
        {
            OtherAdornersInGroup = otherAdornersInGroup;
            Adorner = adorner;
        }
    }
}

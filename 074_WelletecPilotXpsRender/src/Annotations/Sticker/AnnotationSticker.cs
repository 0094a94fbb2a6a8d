using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker
{
    /// <summary>
    /// One markup of an annotation over a page view (AnnotationAdorner hosts it): it spans the page
    /// and draws in page units. A note for a point (a legacy text note, a text sticky note, a point
    /// markup) is a thumb at its position (X, Y); a graphic markup is its figure, drawn by the
    /// markup's geometry converter. Dragging moves the note (when it may move and is not read-only) and reports
    /// DragDelta; the drag's end writes the new place into the markup and reports MarkupChanged.
    /// The thumb's popup shows the annotation's title and author; its context menu is the
    /// sticker's commands.
    /// </summary>
    public class AnnotationSticker : XpsAnnotationSticker, IAnnotationStickerCommandsProvider
    {
        private const double THUMB_SIZE = 20;

        public static readonly DependencyProperty XProperty = DependencyProperty.Register(
            nameof(X), typeof(double), typeof(AnnotationSticker), new PropertyMetadata(0.0, OnPositionChanged));

        public static readonly DependencyProperty YProperty = DependencyProperty.Register(
            nameof(Y), typeof(double), typeof(AnnotationSticker), new PropertyMetadata(0.0, OnPositionChanged));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(AnnotationSticker), new PropertyMetadata(false, OnIsSelectedChanged));

        private readonly int _markupContainerId;
        private readonly Size _pageSize;
        private readonly IAnnotationProxy _annotationProxy;
        private readonly Canvas _canvas = new Canvas();
        private readonly ScaleTransform _scaleTransform = new ScaleTransform(1, 1);
        private readonly Popup _popup;
        private readonly TextBlock _popupText = new TextBlock { Margin = new Thickness(6), TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
        private double _dragX;
        private double _dragY;

        public AnnotationSticker(int markupContainerId, AnnotationContainerWithAttributes annotation, Size pageSize,
            IAnnotationProxy annotationProxy, AnnotationCommandsHelper commandsHelper) : base(pageSize)
        {
            _markupContainerId = markupContainerId;
            _pageSize = pageSize;
            _annotationProxy = annotationProxy;
            CommandsHelper = commandsHelper;
            DeleteAnnotationCommand = new DelegateCommand(() => RequestDeleteNote?.Invoke(this, EventArgs.Empty), () => !IsReadOnly);

            MarkupThumb = new Thumb { Width = THUMB_SIZE, Height = THUMB_SIZE, Cursor = Cursors.Hand };
            MarkupThumb.DragStarted += (s, e) => StartDrag();
            MarkupThumb.DragDelta += (s, e) => Drag(e);
            MarkupThumb.DragCompleted += (s, e) => BoundAdornerDragCompleted(e);
            MarkupThumb.PreviewMouseLeftButtonDown += (s, e) => IsSelected = true;
            AnnotationStickerContextMenuDirector.SetCommandsProvider(MarkupThumb, this);

            AnnotationGeometryContainer = new AnnotationGeometryContainer();
            AnnotationGeometryContainer.PreviewMouseLeftButtonDown += (s, e) => IsSelected = true;

            _popup = new Popup
            {
                PlacementTarget = MarkupThumb,
                Placement = PlacementMode.Right,
                StaysOpen = false,
                Child = new Border { Background = SystemColors.InfoBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = _popupText }
            };

            _canvas.RenderTransform = _scaleTransform;
            _canvas.Children.Add(AnnotationGeometryContainer);
            _canvas.Children.Add(MarkupThumb);
            Content = _canvas;

            Update(annotation);
        }

        public event EventHandler SelectedChanged;
        public event EventHandler DragDelta;
        public event EventHandler<AnnotationChangedArgs> MarkupChanged;
        public event EventHandler RequestDeleteNote;

        public AnnotationContainerWithAttributes Annotation { get; private set; }

        /// <summary>
        /// The markup this sticker shows, one of the annotation's markups.
        /// </summary>
        public AnnotationContainer Markup { get; private set; }

        public int MarkupId => Markup?.Id ?? 0;

        public Guid AnnotationId => Annotation?.Id ?? Guid.Empty;

        public AnnotationCommandsHelper CommandsHelper { get; }

        public ICommand DeleteAnnotationCommand { get; }

        public Thumb MarkupThumb { get; }

        public AnnotationGeometryContainer AnnotationGeometryContainer { get; }

        /// <summary>
        /// A markup drawn as a figure (rectangle, ellipse, line, ...); a point markup, a legacy
        /// note or a markup without a figure is not.
        /// </summary>
        public bool IsGraphicAnnotation { get; private set; }

        /// <summary>
        /// A note not yet saved: its markup has no version yet.
        /// </summary>
        public bool IsNewUnsaved => Markup != null && Markup.Version == default(DateTime);

        public bool IsEditMode => IsSelected && !IsReadOnly && _annotationProxy != null && Annotation != null && _annotationProxy.CanUserEdit(Annotation.AnnotationAttrName, Annotation.Id);

        public bool IsReadOnly { get; set; }

        public bool CanMove { get; set; }

        public bool IsStickyNote { get; set; }

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsOpen
        {
            get { return _popup.IsOpen; }
            set { _popup.IsOpen = value; }
        }

        public void OpenPopup()
        {
            _popupText.Text = string.Join(Environment.NewLine, new[] { Annotation?.Title, Annotation?.Author }.Where(t => !string.IsNullOrEmpty(t)));
            IsOpen = true;
        }

        /// <summary>
        /// Takes the annotation as it now stands: the sticker's markup is read again from it and
        /// the note placed and drawn anew.
        /// </summary>
        public void Update(AnnotationContainerWithAttributes annotation)
        {
            Annotation = annotation;
            Markup = annotation.Markups.FirstOrDefault(m => m.Id == _markupContainerId) ?? annotation.Annotation;
            if (Markup == null)
            {
                return;
            }

            var path = GetFigure(Markup);
            IsGraphicAnnotation = path != null;
            AnnotationGeometryContainer.Path = path;
            MarkupThumb.Visibility = IsGraphicAnnotation ? Visibility.Collapsed : Visibility.Visible;

            // A figure stands where its geometry is; a note at its position (page units).
            var position = IsGraphicAnnotation ? path.Data.Bounds.TopLeft : Markup.GetPosition();
            X = position.X;
            Y = position.Y;
        }

        /// <summary>
        /// Moves the note by a drag's change (view units, turned into page units), its own drag or
        /// one started on another figure of the same selection.
        /// </summary>
        public void Drag(DragDeltaEventArgs dragDeltaEventArgs)
        {
            if (!CanMove || IsReadOnly)
            {
                return;
            }

            X += dragDeltaEventArgs.HorizontalChange / (_scaleTransform.ScaleX == 0 ? 1 : _scaleTransform.ScaleX);
            Y += dragDeltaEventArgs.VerticalChange / (_scaleTransform.ScaleY == 0 ? 1 : _scaleTransform.ScaleY);
            DragDelta?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A drag's end: a note that moved gets its new place written into its markup and reports
        /// the change.
        /// </summary>
        public void BoundAdornerDragCompleted(DragCompletedEventArgs e)
        {
            if (Markup == null || !CanMove || IsReadOnly || (X == _dragX && Y == _dragY))
            {
                return;
            }

            if (IsGraphicAnnotation)
            {
                var moved = AnnotationGeometryContainer.Path;
                var data = moved.Data.CloneCurrentValue();
                data.Transform = new TranslateTransform(X - _dragX, Y - _dragY);
                var path = new Path { Data = data.GetFlattenedPathGeometry(), Stroke = moved.Stroke, StrokeThickness = moved.StrokeThickness, Fill = moved.Fill };
                var markup = MarkupFactory.FromCompact(Markup.Markup);
                Markup.Markup = MarkupGeometryConverterProvider.GetConverter(markup).ToCompactMarkup(path, _pageSize);
                AnnotationGeometryContainer.Path = path;
            }

            Markup.SetPosition(new Point(X, Y));

            _dragX = X;
            _dragY = Y;
            Annotation.UpdateMarkup(Markup);
            MarkupChanged?.Invoke(this, new AnnotationChangedArgs(Annotation));
        }

        protected override UIElement GetElementToTransform()
        {
            return MarkupThumb;
        }

        protected override ScaleTransform GetScaleTransform()
        {
            return _scaleTransform;
        }

        private void StartDrag()
        {
            _dragX = X;
            _dragY = Y;
        }

        private static Path GetFigure(AnnotationContainer container)
        {
            if (container.Kind != AnnotationContainer.MARKUP_NAME || container.Markup == null)
            {
                return null;
            }

            // A point note (and a free text, which has no figure converter) is drawn as a thumb.
            var markup = MarkupFactory.FromCompact(container.Markup);
            if (markup == null || container.Markup.Subtype.IsMarkupForPoint() || markup is FreeTextMarkup)
            {
                return null;
            }

            return MarkupGeometryConverterProvider.GetConverter(markup).ToGeometry();
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sticker = (AnnotationSticker)d;
            Canvas.SetLeft(sticker.MarkupThumb, sticker.X);
            Canvas.SetTop(sticker.MarkupThumb, sticker.Y);
            var path = sticker.AnnotationGeometryContainer.Path;
            if (path != null)
            {
                // The figure keeps its page coordinates; a drag in progress shifts it by the way
                // the note has gone since it was drawn.
                var bounds = path.Data.Bounds;
                path.RenderTransform = new TranslateTransform(sticker.X - bounds.Left, sticker.Y - bounds.Top);
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sticker = (AnnotationSticker)d;
            if (!(bool)e.NewValue)
            {
                sticker.IsOpen = false;
            }

            sticker.SelectedChanged?.Invoke(sticker, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Holds a graphic markup's figure on the sticker's page canvas.
    /// </summary>
    public class AnnotationGeometryContainer : Canvas
    {
        private Path _path;

        public Path Path
        {
            get { return _path; }
            set
            {
                if (_path != null)
                {
                    Children.Remove(_path);
                }

                _path = value;
                if (_path != null)
                {
                    Children.Add(_path);
                }
            }
        }
    }
}

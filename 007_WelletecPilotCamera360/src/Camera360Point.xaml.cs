/*
 * Draws one 360-photo marker on a page, with an arc showing the camera's heading and field of
 * view. X and Y move with thumb drags and are written back to the annotation when a drag ends; a
 * drag that barely moves counts as a click and selects the point. Camera updates arrive through
 * ICameraPositionListener but reshape the arc only while the point is selected. Any change to the
 * origin angle, target angle or field of view recomputes the arc endpoints and large-arc flag,
 * which raise PropertyChanged for the XAML bindings. Context-menu items pass delete, show-card and
 * add-file actions to the commands object by annotation id.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{

    /// <summary>
    /// Holds the arc state in the shape that GetPointsParameters produces and the constructor
    /// accepts.
    /// </summary>
    public class Point360Parameters 
    {
        public double AngleFromOrigin { get; set; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public bool IsLargeArc { get; set; }
        public double  FieldOfView { get; set; }
        public double TargetAngle { get; set; }
        public SolidColorBrush PointColor { get; set; }
    }

    public partial class Camera360Point : XpsAnnotationSticker, INotifyPropertyChanged, ICameraPositionListener
    { 
        private readonly XpsAnnotation _annotation;
        private readonly ICamera360PointCommands _camera360PointCommands;
        private bool _isSelected;
        private Point _startPoint;
        private Point _endPoint;
        private bool _isLargeArc;
        private double _fieldOfView;
        private double _targetAngle;
        private double _angleFromOrigin;
        private SolidColorBrush _pointColor; 
        /// <summary>
        /// These are public delegate fields, not events, so outside code can also invoke them; the
        /// adorner does this for Selected.
        /// </summary>
        public EventHandler<EventArgs> Selected;
        public EventHandler<EventArgs> Changed;
        /// <summary>
        /// Arc endpoints lie on a circle of this radius around (0,0) in the marker's own
        /// coordinates.
        /// </summary>
        private const int RADIUS = 40;
        private const int CENTER_X = 0;
        private const int CENTER_Y = 0;
        public static readonly DependencyProperty AnnotationContentProperty = DependencyProperty.Register(
            nameof(AnnotationContent), typeof(string), typeof(Camera360Point), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty XProperty = DependencyProperty.Register(nameof(X), typeof(double), typeof(Camera360Point), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register(nameof(Y), typeof(double), typeof(Camera360Point), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(Camera360Point), new UIPropertyMetadata(false));

        public Camera360Point(XpsAnnotation annotation, Size pageSize, ICamera360PointCommands camera360PointCommands, Point360Parameters parameters = null) : base(pageSize)
        {
            InitializeComponent();
            _annotation = annotation;
            // With a null annotation, AnnotationContent becomes null instead of throwing.
            AnnotationContent = annotation?.AnnotationId.ToString();
            _camera360PointCommands = camera360PointCommands;
            if (parameters != null)
            {
                // Setting AngleFromOrigin first recomputes the arc with a zero field of view and
                // target angle. StartPoint, EndPoint and IsLargeArc are then overwritten with the
                // saved values, so the saved arc is shown until the next recalculation.
                AngleFromOrigin = parameters.AngleFromOrigin;
                StartPoint = parameters.StartPoint;
                EndPoint = parameters.EndPoint;
                IsLargeArc = parameters.IsLargeArc;
                // These two fields are assigned directly, so they cause no further recalculation.
                _fieldOfView = parameters.FieldOfView;
                _targetAngle = parameters.TargetAngle;
                _pointColor = parameters.PointColor;
            }
        }

        public string AnnotationContent
        {
            get { return (string)GetValue(AnnotationContentProperty); }
            set { SetValue(AnnotationContentProperty, value); }
        }

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        /// <summary>
        /// The setter raises no notification for itself; the recomputed arc properties raise
        /// theirs.
        /// </summary>
        public double AngleFromOrigin
        {
            get => _angleFromOrigin;
            set
            {
                _angleFromOrigin = value;
                RecalculateArc();
            }
        }

        public SolidColorBrush PointColor
        {
            get { return _pointColor; }
            set
            {
                _pointColor = value;
                OnPropertyChanged();
            }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public Point StartPoint
        {
            get { return _startPoint; }
            set
            {
                _startPoint= value;
                OnPropertyChanged();
            }
           
        }
        public Point EndPoint
        {
            get { return _endPoint; }
            set
            {
                _endPoint = value;
                OnPropertyChanged();
            }
        }
        public bool IsLargeArc
        {
            get { return _isLargeArc; }
            set
            {
                _isLargeArc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An unselected point keeps its last arc while the camera moves.
        /// </summary>
        public void OnPositionChanged(double theta)
        {
            if (IsSelected)
                 SetTargetAngle(theta);
        }

        public void OnFieldOfViewChanged(double fieldOfView)
        {
            if (IsSelected)
                SetFieldOfView(fieldOfView);
        }

        /// <summary>
        /// PointColor is the same brush object, not a copy.
        /// </summary>
        public Point360Parameters GetPointsParameters()
        {
            return new Point360Parameters()
            {
                AngleFromOrigin = AngleFromOrigin,
                StartPoint = StartPoint,
                EndPoint = EndPoint,
                IsLargeArc = IsLargeArc,
                FieldOfView = _fieldOfView,
                TargetAngle = _targetAngle,
                PointColor = _pointColor
            };
        }

        protected override UIElement GetElementToTransform()
        {
            return photo360Thumb;
        }

        protected override ScaleTransform GetScaleTransform()
        {
            return scaleTransform;
        }

        private void MenuItemDeleteClick(object sender, RoutedEventArgs e)
        {
            _camera360PointCommands.DeleteAnnotation(_annotation.AnnotationId);

        }

        private void MenuItemShowObjectCardClick(object sender, RoutedEventArgs e)
        {
            // Changed is raised only when ShowObjectCard reports true.
            if (_camera360PointCommands.ShowObjectCard(_annotation.AnnotationId))
                Changed?.Invoke(this, EventArgs.Empty);
        }

        private void MenuItemUpdateClick(object sender, RoutedEventArgs e)
        {
            _camera360PointCommands.AddFileToAnnotation(_annotation.AnnotationId);
        }
        /// <summary>
        /// On an editable point, a move above 0.001 on either axis counts as a drag: the new position is written to the
        /// annotation and saved. Otherwise it counts as a click and selects the point.
        /// </summary>
        private void AnnotationThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A read-only point always falls through to selection, however far it was dragged.
            if (!IsReadOnly && (Math.Abs(e.HorizontalChange) > 0.001 || Math.Abs(e.VerticalChange) > 0.001))
            {
                // X and Y were already moved during ThumbDragDelta, so the annotation receives the
                // final position.
                _annotation.PositionX = X;
                _annotation.PositionY = Y;
                _camera360PointCommands.UpdateAnnotation(_annotation);
                return;
            }

            IsSelected = true;
            Selected?.Invoke(this, EventArgs.Empty);
        }

        private void AnnotationThumbDragStarted(object sender, DragStartedEventArgs e)
        {

        }

        /// <summary>
        /// The pointer delta is divided by the current scale so the marker follows the pointer. For
        /// example, at ScaleX 2 a 10-pixel move adds 5 to X. The event is marked handled only on
        /// editable points.
        /// </summary>
        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!IsReadOnly)
            {
                X += e.HorizontalChange / scaleTransform.ScaleX;
                Y += e.VerticalChange / scaleTransform.ScaleY;
                e.Handled = true;
            }
        }

        private void SetFieldOfView(double angle)
        {
            _fieldOfView = angle;
            RecalculateArc();
        }

        private void SetTargetAngle(double theta)
        {
            _targetAngle = theta;
            RecalculateArc();
        }

        /// <summary>
        /// The heading in degrees is AngleFromOrigin - 180 + target - 90, and the arc spans half
        /// the field of view on each side of it. For example, angle 0, target 90 and field of view
        /// 60 give a heading of -180°, start -210° and end -150°. On the radius-40 circle that
        /// yields StartPoint (-34.6, 20) and EndPoint (-34.6, -20).
        /// </summary>
        private void RecalculateArc()
        {
            var thetaRads = MathUtils.Deg2Rad(AngleFromOrigin - 180 + _targetAngle - 90);
            var fovRads = MathUtils.Deg2Rad(_fieldOfView) / 2.0;

            var thetaStart = thetaRads - fovRads;
            var thetaEnd = thetaRads + fovRads;

            var thetaDiff = thetaEnd - thetaStart;

            // thetaDiff equals the field of view in radians, so the large-arc flag is set once the
            // field of view reaches 180 degrees.
            IsLargeArc = thetaDiff >= Math.PI;
            StartPoint = new Point(CENTER_X + RADIUS*Math.Cos(thetaStart),CENTER_Y + RADIUS*Math.Sin(thetaStart));
            EndPoint = new Point(CENTER_X + RADIUS*Math.Cos(thetaEnd), CENTER_Y + RADIUS*Math.Sin(thetaEnd));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}

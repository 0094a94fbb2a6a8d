/*
 * Shows a WPF control as a flat quad in a 3D scene. The quad keeps the control's pixel size and
 * faces the screen however the camera turns. The control is hosted on a Viewport2DVisual3D, and
 * BillboardGeometryBuilder recomputes the mesh positions around Position. While the visual has a
 * parent, it listens weakly to every rendered frame and rebuilds only when the screen transform
 * changed. A second, one-shot listener rebuilds once after the view model raises UpdateGeometry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Welletec.Pilot.Camera360.Panorama.Geometry3D.Billboards;
using Welletec.Pilot.Camera360.Panorama.Geometry3D.EventListeners;
using Welletec.Pilot.Camera360.Panorama.Geometry3D.Helpers;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D
{
    class RemarkVisual3D : ModelVisual3D
    {
        /// <summary>
        /// Setting Control rehosts it on the quad and rebuilds the geometry through
        /// OnControlChanged.
        /// </summary>
        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.Register(nameof(Control), typeof(Control), typeof(RemarkVisual3D),
                                        new UIPropertyMetadata(null, OnControlChanged));

        public Control Control
        {
            get { return (Control)GetValue(ControlProperty); }
            set { SetValue(ControlProperty, value); }
        }

        private static void OnControlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (RemarkVisual3D)sender;
            var c = e.NewValue as Control;
            control.UpdateVisualControl(c);
        }

        #region Position3D
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point3D), typeof(RemarkVisual3D), new PropertyMetadata(default(Point3D)));

        public Point3D Position
        {
            get { return (Point3D)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        #endregion

        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(Guid), typeof(RemarkVisual3D), new PropertyMetadata(default(Guid)));

        public Guid Id
        {
            get { return (Guid)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public RemarkVisual3D()
        {
            _builder = new BillboardGeometryBuilder(this);
            // One quad: texture coordinates (0,1), (1,1), (1,0), (0,0) match the corner order
            // left-bottom, right-bottom, right-top, left-top from GetPositions, so the control
            // appears upright.
            _mesh = new MeshGeometry3D()
            {
                TriangleIndices = BillboardGeometryBuilder.CreateIndices(1),
                TextureCoordinates = new PointCollection
                {
                    new Point(0f, 1f),
                    new Point(1f, 1f),
                    new Point(1f, 0f),
                    new Point(0f, 0f)
                }
            };
            var material = new DiffuseMaterial();
            material.Brush = new SolidColorBrush(Colors.White);
            // Marks this material as the one that carries the hosted control, so the control is
            // drawn onto the quad.
            Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);
            _viewport2DVisual3D = new Viewport2DVisual3D();
            _viewport2DVisual3D.Geometry = _mesh;
            _viewport2DVisual3D.Material = material;

            Children.Add(_viewport2DVisual3D);

            // The listeners live in fields because the rendering manager refers to them only
            // weakly; without these references the callbacks could stop.
            _renderingEventListener = new RenderingEventListener(OnCompositionTargetRendering);
            _renderingEventListener2 = new RenderingEventListener(OnCompositionTargetRendering2);
        }

        private readonly Viewport2DVisual3D _viewport2DVisual3D;
        private readonly RenderingEventListener _renderingEventListener;
        private readonly RenderingEventListener _renderingEventListener2;

        private readonly MeshGeometry3D _mesh;
        private readonly BillboardGeometryBuilder _builder;

        private bool _isRendering;

        /// <summary>
        /// Turning on adds the per-frame listener and turning off removes it; setting the same
        /// value returns early, so the listener is never added twice.
        /// </summary>
        public bool IsRendering
        {
            get { return _isRendering; }
            set
            {
                if (value == _isRendering)
                    return;

                _isRendering = value;

                if (_isRendering)
                    SubscribeToRenderingEvent(_renderingEventListener);
                else
                    UnsubscribeRenderingEvent(_renderingEventListener);
            }
        }

        /// <summary>
        /// Each call with a control whose DataContext is a PanoramaRemarkViewModelBase adds another
        /// UpdateGeometry handler. Each handler asks for a rebuild on the next frame. The control
        /// is then measured against 1000×1000 and arranged at its desired size, so ActualWidth and
        /// ActualHeight are set before the quad is built.
        /// </summary>
        public void UpdateVisualControl(Control control)
        {
            _viewport2DVisual3D.Visual = control;
            if (control == null)
                return;
            var viewModel = control.DataContext as PanoramaRemarkViewModelBase;
            if (viewModel != null)
                viewModel.UpdateGeometry += (o, e) =>
            {
                SubscribeToRenderingEvent(_renderingEventListener2);
            };

            Control.Measure(new Size(1000, 1000));
            Control.Arrange(new Rect(Control.DesiredSize));

            UpdateGeometry();
        }

        protected  void SubscribeToRenderingEvent(RenderingEventListener listener)
        {
            RenderingEventManager.AddListener(listener);
        }

        protected  void UnsubscribeRenderingEvent(RenderingEventListener listener)
        {
            RenderingEventManager.RemoveListener(listener);
        }

        /// <summary>
        /// Per-frame path: it returns when rendering is off, when IsAttachedToViewport3D is false,
        /// or when UpdateTransforms reports no new matrices, so the mesh is rebuilt only after the
        /// view changes.
        /// </summary>
        protected virtual void OnCompositionTargetRendering(object sender, RenderingEventArgs eventArgs)
        {
            if (!_isRendering)
                return;

            if (!this.IsAttachedToViewport3D())
                return;

            if (!UpdateTransforms())
                return;

            UpdateGeometry();
        }

        /// <summary>
        /// One-shot: it removes itself first, then rebuilds with the current transforms.
        /// </summary>
        protected virtual void OnCompositionTargetRendering2(object sender, RenderingEventArgs eventArgs)
        {
             UnsubscribeRenderingEvent(_renderingEventListener2);
            UpdateGeometry();
        }

        /// <summary>
        /// Gaining a parent starts per-frame updates and losing it stops them; the control is laid
        /// out again in both cases.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            IsRendering = VisualTreeHelper.GetParent(this) != null;

            Control.Measure(new Size(1000, 1000));
            Control.Arrange(new Rect(Control.DesiredSize));
        }

        protected bool UpdateTransforms()
        {
            return _builder.UpdateTransforms();
        }

        /// <summary>
        /// One centred billboard with the control's rendered size at Position. The 0.001 depth
        /// offset is scaled by W like the extents, and the empty Vector adds no screen shift.
        /// </summary>
        protected void UpdateGeometry()
        {
            _mesh.Positions = _builder.GetPositions(new[]{ new Billboard(Position, Control.ActualWidth, Control.ActualHeight, HorizontalAlignment.Center, VerticalAlignment.Center, 0.001) }, new Vector());
        }
    }
}

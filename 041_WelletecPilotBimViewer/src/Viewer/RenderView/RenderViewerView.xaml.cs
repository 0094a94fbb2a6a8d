/*
 * A WPF control that hosts a WinForms child surface for a native 3D scene and routes camera input,
 * scene edits and overlay popups to it. The constructor creates a thread-safe scene wrapper. Once
 * the child's window handle exists, ControlHandleCreated builds the controller, initializes the
 * scene with theme, language, font and DPI, and only then attaches mouse and keyboard handlers.
 * Most interface members forward straight to the scene or the controller, and the _disposed flag
 * silences a subset of them before a successful initialization and after Dispose. Update sessions
 * are counted so the scene redraws when the last one closes. Remark popups are placed over the
 * airspace overlay from touch point screen coordinates, and their sizes are remembered per remark
 * type through the settings serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.AirspaceOverlay;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Adapters;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Popup;
using Welletec.Pilot.Theme.Tools;
using ClipBoxData = Welletec.Pilot.BimUtils.ClipBoxData;
using ClipPlane = Welletec.Pilot.BimUtils.ClipPlane;
using RenderOptions = Welletec.Pilot.BimUtils.RenderOptions;
using UserControl = System.Windows.Controls.UserControl;
using LayoutHelper = Welletec.Pilot.VisualElements.Tools.LayoutHelper;
using PilotTheme = Welletec.Pilot.Themes.ThemeNames;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public partial class RenderViewerView : UserControl, IScene, IDisposable, IUpdateScene, ISceneControlProxy, ISupportSettingsSerialization
    {
        /// <summary>
        /// Every scene operation in this control ends here. The factory's scene is wrapped in
        /// SceneThreadSafeWrapper, so calls from timer threads and UI handlers go through the same
        /// wrapper. It is disposed last in Dispose.
        /// </summary>
        private readonly RendererCLI.ISceneInterface _sceneControl;
        /// <summary>
        /// Stays null until the hosted control's handle is created. Input handlers and popup code
        /// dereference it without a null check and rely on that ordering.
        /// </summary>
        private RenderViewerController _controller;
        /// <summary>
        /// A one-shot 500 ms timer that ZoomCamera restarts on every zoom step. It is created only
        /// after the scene initializes successfully.
        /// </summary>
        private System.Timers.Timer _zoomTimer;
        /// <summary>
        /// Starts as true, so guarded IScene and IUpdateScene calls do nothing until Initialize
        /// reports success. It is volatile because the timer callback and other threads can run
        /// while it changes.
        /// </summary>
        private volatile bool _disposed = true;

        public RenderViewerView()
        {
            // Must run first so that WinFormsHostControl and the other named XAML elements exist
            // before events are attached.
            InitializeComponent();

            var sceneFactory = new SceneFactory();
            // ReportException is handed to the native scene as its error callback. Errors raised
            // before a controller exists are dropped there.
            _sceneControl = new SceneThreadSafeWrapper(sceneFactory.CreateScene(ReportException));

            // Creating the handle drives the rest of the setup, because the scene needs a real
            // window handle to render into.
            WinFormsHostControl.HandleCreated += ControlHandleCreated;
            WinFormsHostControl.Resize += ControlResize;
            WinFormsHostControl.Paint += ControlPaint;

            // Restores serializable settings such as RemarkPopupSizeByTypeId before any remark
            // popup can open and read them.
            SettingsSerializer.Current.Restore(this);
        }

        /// <summary>
        /// Holds the text written by the CodedUiHitTest command. It defaults to empty until the
        /// command runs.
        /// </summary>
        public static readonly DependencyProperty CodedUiHitTestResultProperty =
            DependencyProperty.Register("CodedUiHitTestResult", typeof(string), typeof(RenderViewerView), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Holds the camera position text written by CodedUiGetCameraPosition. It defaults to
        /// empty.
        /// </summary>
        public static readonly DependencyProperty CodedUiCameraPositionProperty =
            DependencyProperty.Register("CodedUiCameraPosition", typeof(string), typeof(RenderViewerView), new PropertyMetadata(string.Empty));

        public string CodedUiHitTestResult
        {
            get { return (string) GetValue(CodedUiHitTestResultProperty); }
            set { SetValue(CodedUiHitTestResultProperty, value); }
        }

        public string CodedUiCameraPosition
        {
            get { return (string) GetValue(CodedUiCameraPositionProperty); }
            set { SetValue(CodedUiCameraPositionProperty, value); }
        }

        /// <summary>
        /// Returns null until the hosted control's handle has been created.
        /// </summary>
        public RenderViewerController Controller { get { return _controller; } }

        /// <summary>
        /// These IScene members only relay tab, activity and docking state to the airspace overlay.
        /// They are skipped while the scene is uninitialized or disposed.
        /// </summary>
        void IScene.SetTabId(Guid tabId, Guid activeTabId)
        {
            if (_disposed) return;
            airspaceOverlay.SetTabId(tabId, activeTabId);
        }

        void IScene.SetIsActive(bool isActive, Guid activeTabId)
        {
            if (_disposed) return;
            airspaceOverlay.SetIsActive(isActive, activeTabId);
        }

        void IScene.OnUndocked(IntPtr handle)
        {
            if (_disposed) return;
            airspaceOverlay.OnUndocked(handle);
        }

        void IScene.OnDocked()
        {
            if (_disposed) return;
            airspaceOverlay.OnDocked();
        }

        /// <summary>
        /// Copies _controller to a local before the null-conditional chain, so the reference cannot
        /// change midway. If there is no controller, view model or listener, the exception is
        /// silently dropped.
        /// </summary>
        private void ReportException(Exception ex)
        {
            var controller = _controller;
            controller?.RenderViewerViewModel?.ExceptionListener?.HandleError(ex);
        }

        /// <summary>
        /// Gives keyboard focus to the hosted control so that key handlers on wfh receive WASD and
        /// arrow input.
        /// </summary>
        public void FocusScene()
        {
            if (_disposed) return;
            WinFormsHostControl.Focus();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // ItemsSource is assigned in ControlHandleCreated together with _controller, so a null
            // here means the controller does not exist yet and must not be touched.
            if (popupItemsControl.ItemsSource == null)
                return;

            // An open remark popup is hidden on resize rather than moved. Its offsets were
            // computed against the previous layout.
            if (_controller.RenderViewerViewModel.PopupsController.RemarksPopupId.HasValue)
            {
                _controller.RenderViewerViewModel.PopupsController.HideRemarkPopup();
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The popup items control gets the same view model, so popup templates bind against
            // it.
            popupItemsControl.DataContext = DataContext;
            if (DataContext is RenderViewerViewModel renderVm)
            {
                // Gives the view model this view as its way to act on the scene.
                renderVm.SetSceneInteraction(this);
            }
        }

        private void ControlResize(object sender, EventArgs e)
        {
            // The WinForms control reports its size in device pixels, and the scene viewport is
            // resized to match.
            if (sender is System.Windows.Forms.Control c)
            {
                _sceneControl.Resize(c.Width, c.Height);
            }
        }

        private void ControlHandleCreated(object sender, EventArgs e)
        {
            // The direct cast throws if DataContext is not a RenderViewerViewModel. That object
            // must already be set when the handle appears.
            _controller = new RenderViewerController(this, (RenderViewerViewModel)DataContext);
            popupItemsControl.ItemsSource = _controller.RenderViewerViewModel.PopupsController.Popups;

            var fontFamily = TryFindResource("DefaultFontFamily") as FontFamily;
            var fontFamilyName = fontFamily?.ToString();
            var fontSize = TryFindResource("DefaultFontSize") as double?;

            // If the default font resources are missing, setup stops here. The controller exists,
            // but the scene stays uninitialized, _disposed stays true and no input handlers are
            // attached.
            if (fontFamily == null || fontFamilyName == null || fontSize == null)
                return;

            var dpiScale = VisualTreeHelper.GetDpi(this);

            // The scene receives a skin index: 1 for the dark theme and 0 for every other theme.
            var skinIndex = _controller.RenderViewerViewModel.Theme == PilotTheme.Dark ? 1 : 0;
            var current = System.Globalization.CultureInfo.CurrentUICulture;
            // The language index is 1 when the UI culture or its parent is Russian, for example
            // "ru-RU", whose parent is "ru". Otherwise it is 0, as for "en-US".
            var languageIndex = current.Name.ToLowerInvariant() == "ru" ||
                                current.Parent.Name.ToLowerInvariant() == "ru"
                ? 1
                : 0;

            // The scene renders into the WinForms control's window handle. Fonts are given by
            // family name and size, and DPI is given separately per axis as floats.
            var status = _sceneControl.Initialize(_controller.RenderViewerViewModel, WinFormsHostControl.Handle, skinIndex,
                languageIndex, _controller.GraphicalDebugMode, fontFamilyName, fontSize.Value, (float)dpiScale.PixelsPerInchX, (float)dpiScale.PixelsPerInchY);

            // Any nonzero status is treated as failure. The control is left in the disposed state,
            // with no timers and no input handlers.
            if(status != 0)
            {
                _disposed = true;
                return;
            }
            _disposed = false;

            // Timers start only after a successful initialization, because the zoom callback
            // redraws the scene.
            InitializeTimers();
            // Reads the view model's current settings and applies them again, so the newly
            // initialized scene receives them.
            _controller.RenderViewerViewModel.ApplySettings(_controller.RenderViewerViewModel.GetSettings());

            // Mouse handlers are attached last so that no input reaches the controller before the
            // scene is ready.
            WinFormsHostControl.MouseDown += OnMouseDown;
            WinFormsHostControl.MouseUp += OnMouseUp;
            WinFormsHostControl.MouseDoubleClick += OnMouseDoubleClick;
            WinFormsHostControl.MouseMove += OnMouseMove;
            WinFormsHostControl.MouseWheel += OnMouseWheel;
            WinFormsHostControl.MouseEnter += OnMouseEnter;
            WinFormsHostControl.MouseLeave += OnMouseLeave;

            // Key events come from wfh rather than the WinForms control and arrive as WPF key
            // events.
            wfh.KeyUp += OnKeyUp;
            wfh.KeyDown += OnKeyDown;
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keystrokes typed into a focused remark popup must not move the camera or trigger
            // undo.
            if (remarkPopup.IsOpen && remarkPopup.IsKeyboardFocusWithin)
            {
                return;
            }

            switch (e.Key)
            {
                // Each movement key sets its own power-of-two direction value: W 1, A 2, S 4, D 8,
                // Q 16, E 32, Left 64, Right 128, Down 256, Up 512. A key applies only with no
                // modifier or Shift alone. Shift is allowed because it is the increased-speed key,
                // while shortcuts such as Ctrl+S pass through unhandled.
                case Key.W:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(1, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.A:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(2, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.S:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(4, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.D:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(8, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Q:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(16, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.E:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(32, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Left:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(64, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Right:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(128, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Up:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(512, true);
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Down:
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((ISceneControlProxy)this).SetImpulseDirection(256, true);
                            e.Handled = true;
                        }
                    }
                    break;
                // Left Shift switches the scene to increased impulse whatever other modifiers are
                // down. Holding Shift with W therefore moves faster rather than cancelling the
                // move.
                case Key.LeftShift:
                    {
                        ((ISceneControlProxy)this).SetIncreasedImpulse(true);
                        e.Handled = true;
                    }
                    break;
                // Escape clears the selection but leaves the event unhandled, so it keeps routing.
                case Key.Escape: _controller.UnselectAll(); break;
                case Key.Y:
                    // HasFlag accepts Ctrl+Y together with other modifiers. The event is marked
                    // handled only when the controller actually processed the redo locally;
                    // otherwise it continues to outer handlers.
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && _controller.ProcessRedoLocally())
                        e.Handled = true;
                    break;

                case Key.Z:
                    // Undo follows the same rule as redo: the event is handled only if the
                    // controller processed Ctrl+Z itself.
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && _controller.ProcessUndoLocally())
                        e.Handled = true;
                    break;
            }
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // This is the same guard as OnKeyDown, so key releases typed into a focused remark
            // popup are ignored.
            if (remarkPopup.IsOpen && remarkPopup.IsKeyboardFocusWithin)
            {
                return;
            }

            // Releases ignore modifiers and clear the same direction value that the matching
            // key-down set. A key pressed with Shift still stops when Shift is let go first.
            switch (e.Key)
            {
                case Key.W:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(1, false);
                        e.Handled = true;
                    }
                    break;
                case Key.A:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(2, false);
                        e.Handled = true;
                    }
                    break;
                case Key.S:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(4, false);
                        e.Handled = true;
                    }
                    break;
                case Key.D:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(8, false);
                        e.Handled = true;
                    }
                    break;
                case Key.Q:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(16, false);
                        e.Handled = true;
                    }
                    break;
                case Key.E:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(32, false);
                        e.Handled = true;
                    }
                    break;
                case Key.Left:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(64, false);
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(128, false);
                        e.Handled = true;
                    }
                    break;
                case Key.Up:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(512, false);
                        e.Handled = true;
                    }
                    break;
                case Key.Down:
                    {
                        ((ISceneControlProxy)this).SetImpulseDirection(256, false);
                        e.Handled = true;
                    }
                    break;
                case Key.LeftShift:
                    {
                        ((ISceneControlProxy)this).SetIncreasedImpulse(false);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void InitializeTimers()
        {
            _zoomTimer = new System.Timers.Timer(500);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread. The
            // callback ends zoom navigation and then redraws.
            _zoomTimer.Elapsed += (_, elapsedEvent) =>
            {
                _controller.SetNavigationByMouseActive(NavigationFlags.Zoom, false);
                _sceneControl?.Draw();
            };
            // AutoReset false makes the timer one-shot, so each Start gives exactly one callback
            // 500 ms later.
            _zoomTimer.AutoReset = false;
            // Enabling the timer here starts it at once, so its first callback fires 500 ms after
            // initialization even if no zoom has happened.
            _zoomTimer.Enabled = true;
        }

        private void ControlPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Each WinForms paint request redraws the scene.
            _sceneControl.Draw();
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // Lets the controller end hover effects when the pointer leaves the render surface.
            _controller.OnMouseLeave();
        }

        private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Clicking the render surface takes focus, so keyboard navigation works right after a
            // click.
            if (sender is System.Windows.Forms.Control control && !control.Focused)
            {
                control.Focus();
            }
            _controller.OnMouseDown(e.X, e.Y, e.Button);
        }

        private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The capture state tells the controller whether the hosted control still held the
            // mouse when the button was released.
            _controller.OnMouseUp(e.X, e.Y, e.Button, WinFormsHostControl.Capture);
        }

        private void OnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _controller.OnMouseDoubleClick(e.X, e.Y, e.Button);
        }

        private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _controller.OnMouseMove(e.X, e.Y, e.Button);
            // Mouse moves over the hosted WinForms control are re-raised as a WPF MouseMove routed
            // event from this view. WPF listeners around the control then see the pointer moving,
            // in control-relative coordinates, with timestamp 0.
            var eventObj = new Controls.HidingPanel.MouseMoveEventArgs(Mouse.PrimaryDevice, 0, new Point(e.X, e.Y))
            {
                RoutedEvent = Mouse.MouseMoveEvent,
                Source = this
            };
            this.RaiseEvent(eventObj);
        }

        /// <summary>
        /// Counts the open update sessions. It is changed only with Interlocked, because sessions
        /// may close on other threads.
        /// </summary>
        private int _sessionCount;
        /// <summary>
        /// Set by the latest Update call, so a later Update(false) clears an earlier request to
        /// force a draw.
        /// </summary>
        private bool _forceUpdate;

        /// <summary>
        /// Grows by one line on every ZoomCamera call and is never trimmed. It is exposed through
        /// the HelpText automation property.
        /// </summary>
        private string _wheelDebugOutput = string.Empty;

        private void OnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Delta becomes whole wheel notches through integer division by the system scroll
            // delta. With a scroll delta of 120, e.Delta 240 gives 2, -120 gives -1, and a partial
            // 60 gives 0.
            var wheel = new Welletec.Pilot.BimUtils.MouseWheel()
            {
                MouseX = e.X,
                MouseY = e.Y,
                Delta = e.Delta / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta
            };
            _controller.OnMouseWheel(wheel);
        }

        void ISceneControlProxy.Draw()
        {
            _sceneControl.Draw();
        }

        void ISceneControlProxy.DoDraggingManipulate(System.Windows.Point? pointFrom, System.Windows.Point? pointTo)
        {
            // Both points are required; a missing one makes the call do nothing. The manipulation
            // is drawn at once, unlike MoveCamera and RotateCamera, which leave drawing to the
            // caller.
            if (!pointFrom.HasValue || !pointTo.HasValue) return;
            _sceneControl.DoDraggingManipulate(pointFrom.Value.X, pointFrom.Value.Y, pointTo.Value.X, pointTo.Value.Y);
            _sceneControl.Draw();
        }

        void ISceneControlProxy.SetDraggingManipulate(MousePosIntersect.ObjectType draggingManipulate)
        {
            _sceneControl.SetDraggingManipulate(draggingManipulate);
        }

        MousePosIntersect.ObjectType ISceneControlProxy.GetDraggingManipulate()
        {
            return _sceneControl.GetDraggingManipulate();
        }

        ModelPartPlacement ISceneControlProxy.GetModelPartPlacement(Guid modelPartId)
        {
            return _sceneControl.GetModelPartPlacement(modelPartId);
        }

        void ISceneControlProxy.MoveCamera(System.Windows.Point? pointFrom, System.Windows.Point? pointTo)
        {
            if (!pointFrom.HasValue || !pointTo.HasValue) return;
            // Marks pan navigation active in the controller before moving the camera.
            _controller.SetNavigationByMouseActive(NavigationFlags.Pan, true);
            _sceneControl.Move(pointFrom.Value.X, pointFrom.Value.Y, pointTo.Value.X, pointTo.Value.Y);
        }

        void ISceneControlProxy.ZoomCamera(Welletec.Pilot.BimUtils.MouseWheel wheel, bool ignorePickResult)
        {
            // Stopping and restarting the timer around each step makes zoom mode end 500 ms after
            // the last wheel step. With steps 200 ms apart, the zoom flag stays set until 500 ms
            // after the final one.
            _zoomTimer.Stop();
            _controller.SetNavigationByMouseActive(NavigationFlags.Zoom, true);
            _sceneControl.Zoom(wheel.MouseX, wheel.MouseY, wheel.Delta, ignorePickResult);
            _zoomTimer.Start();
            var dbg = DateTime.Now;
            // Appends a line holding the time, milliseconds, cursor position and notch delta, then
            // publishes the whole accumulated log as the control's automation help text.
            _wheelDebugOutput += Environment.NewLine + $"WHEEL DEBUG: {dbg:G} {dbg.Millisecond}  x:{wheel.MouseX}; y:{wheel.MouseY}; delta:{wheel.Delta};";
            this.SetValue(System.Windows.Automation.AutomationProperties.HelpTextProperty, _wheelDebugOutput);
        }

        void ISceneControlProxy.SetMoveByImpulseEnabled(bool value)
        {
            _sceneControl.SetMoveByImpulseEnabled(value);
        }

        void ISceneControlProxy.SetImpulseDirection(int dir, bool add)
        {
            // dir is one of the power-of-two values used by the key handlers. add is true on key
            // down and false on key up.
            _sceneControl.SetImpulseDirection(dir, add);
        }

        void ISceneControlProxy.SetIncreasedImpulse(bool value)
        {
            _sceneControl.SetIncreasedImpulse(value);
        }

        void ISceneControlProxy.ClickViewCubeBtn(uint id)
        {
            _sceneControl.ClickViewCubeBtn(id);
        }

        void ISceneControlProxy.RotateCamera(System.Windows.Point? pointFrom, System.Windows.Point? pointTo, bool orbiting)
        {
            if (!pointFrom.HasValue || !pointTo.HasValue) return;
            // orbiting is passed through to the scene, which picks the rotation mode. Missing
            // points make the call do nothing.
            _sceneControl.Rotate(pointFrom.Value.X, pointFrom.Value.Y, pointTo.Value.X, pointTo.Value.Y, orbiting);
        }

        void ISceneControlProxy.SetNavigationByMouseActive(bool isActive)
        {
            _sceneControl.SetNavigationByMouseActive(isActive);
        }

        void ISceneControlProxy.SaveMousePos(int x, int y)
        {
            _sceneControl.SaveMousePos(x, y);
        }

        MousePosIntersect ISceneControlProxy.MousePos(System.Windows.Point? point)
        {
            // A missing point yields null without asking the scene.
            if (!point.HasValue) return null;
            return _sceneControl.MousePos(point.Value.X, point.Value.Y);
        }

        MousePosIntersect ISceneControlProxy.MouseHover(double x, double y, bool showContour)
        {
            return _sceneControl.MouseHover(x, y, showContour);
        }

        /// <summary>
        /// The measurement operations forward unchanged to the scene, with no check against the
        /// disposed state.
        /// </summary>
        public int MeasurementsGetType()
        {
            return _sceneControl.MeasurementsGetType();
        }

        public void MeasurementsSetType(int type)
        {
            _sceneControl.MeasurementsSetType(type);
        }

        public void MeasurementsCancel()
        {
            _sceneControl.MeasurementsCancel();
        }

        public void MeasurementsClearSelection()
        {
            _sceneControl.MeasurementsClearSelection();
        }

        public string MeasurementsGetSelectedToolsText()
        {
            return _sceneControl.MeasurementsGetSelectedToolsText();
        }

        public bool MeasurementsHasSelectedTools()
        {
            return _sceneControl.MeasurementsHasSelectedTools();
        }

        public void MeasurementsSelectTool(uint measureId, int measurePointId)
        {
            _sceneControl.MeasurementsSelectTool(measureId, measurePointId);
        }

        public void MeasurementsDeleteSelectedEditControl()
        {
            _sceneControl.MeasurementsDeleteSelectedEditControl();
        }

        public void MeasurementsDeleteSelectedTools()
        {
            _sceneControl.MeasurementsDeleteSelectedTools();
        }

        public bool MeasurementsIsInputToolInProgress()
        {
            return _sceneControl.MeasurementsIsInputToolInProgress();
        }

        public void MeasurementsTryInputPoint()
        {
            _sceneControl.MeasurementsTryInputPoint();
        }

        public void MeasurementsRecalculate()
        {
            _sceneControl.MeasurementsRecalculate();
        }

        /// <summary>
        /// The model-part move operations forward unchanged to the scene.
        /// </summary>
        public void MoveModelPartSetType(int type)
        {
            _sceneControl.MoveModelPartSetType(type);
        }

        public int MoveModelPartGetType()
        {
            return _sceneControl.MoveModelPartGetType();
        }

        public bool MoveModelPartIsSpecifyingModelPart()
        {
            return _sceneControl.MoveModelPartIsSpecifyingModelPart();
        }

        public bool MoveModelPartIsSpecifyingPoints()
        {
            return _sceneControl.MoveModelPartIsSpecifyingPoints();
        }

        public void MoveModelPartSpecifyModelPart(Guid modelPartId)
        {
            _sceneControl.MoveModelPartSpecifyModelPart(modelPartId);
        }

        public void SetPointCloudColorSource(PointCloudColorSource source)
        {
            // The enum is passed as its integer value. The panorama popup is then updated through
            // Controller, which must already exist at this point.
            _sceneControl.SetPointCloudColorSource((int)source);
            Controller.RenderViewerViewModel.PopupsController.UpdateCloudSourcePanoramaPopup(source);
        }

        public void SetPointCloudPalette(uint[] argbColors)
        {
            // The palette goes to the scene as packed ARGB values.
            _sceneControl.SetPointCloudPalette(argbColors);
        }

        public void SetPointCloudIntensityRange(float min, float max)
        {
            _sceneControl.SetPointCloudIntensityRange(min, max);
        }

        public void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude)
        {
            _sceneControl.SetPointCloudAltitudeRange(min, max, isAutoAltitude);
        }

        bool ISceneControlProxy.MoveModelPartSpecifyPointClick()
        {
            return _sceneControl.MoveModelPartSpecifyPointClick();
        }

        void ISceneControlProxy.MoveModelPartUndoPoint()
        {
            _sceneControl.MoveModelPartUndoPoint();
        }

        void ISceneControlProxy.MoveModelPartRedoPoint()
        {
            _sceneControl.MoveModelPartRedoPoint();
        }

        void ISceneControlProxy.SetMousePointToCamera(double x, double y)
        {
            _sceneControl.SetMousePointToCamera(x, y);
        }

        /// <summary>
        /// These touch point calls act on the scene itself. The IUpdateScene versions further down
        /// go through the controller instead.
        /// </summary>
        uint ISceneControlProxy.AddTouchPoint(Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, IfcNodeId nodeId)
        {
            return _sceneControl.AddTouchPoint(point, colorScheme, touchPointType, nodeId);
        }

        void ISceneControlProxy.DeleteTouchPoint(uint id, IfcNodeId nodeId)
        {
            _sceneControl.DeleteTouchPoint(id, nodeId);
        }

        void ISceneControlProxy.SetTouchPointSelection(uint touchPointId, bool isSelected, IfcNodeId id)
        {
            _sceneControl.SetTouchPointSelection(touchPointId, isSelected, id);
        }

        void ISceneControlProxy.SetTouchPointsVisibility(TouchPointType touchPointType, bool isVisible)
        {
            _sceneControl.SetTouchPointsVisibility(touchPointType, isVisible);
        }

        void ISceneControlProxy.SetTouchPointStatus(uint touchPointId, string statusName, IfcNodeId id)
        {
            _sceneControl.SetTouchPointStatus(touchPointId, statusName, id);
        }

        /// <summary>
        /// The clip plane and clip box calls forward unchanged to the scene.
        /// </summary>
        uint ISceneControlProxy.AddClipPlane(Vector3d point, Point3dfm normal, bool isPositionGlobal)
        {
            return _sceneControl.AddClipPlane(point, normal, isPositionGlobal);
        }

        void ISceneControlProxy.InvertClipPlane(uint clipPlaneId)
        {
            _sceneControl.InvertClipPlane(clipPlaneId);
        }

        void ISceneControlProxy.DeleteClipPlane(uint clipPlaneId)
        {
            _sceneControl.DeleteClipPlane(clipPlaneId);
        }

        ClipPlane ISceneControlProxy.GetClipPlaneData(uint clipPlaneId)
        {
            return _sceneControl.GetClipPlaneData(clipPlaneId);
        }

        void ISceneControlProxy.ClearClipPlanes()
        {
            _sceneControl.ClearClipPlanes();
        }

        void ISceneControlProxy.ClearClipBoxes()
        {
            _sceneControl.ClearClipBoxes();
        }

        List<ClipBoxData> ISceneControlProxy.GetClipBoxesData()
        {
            return _sceneControl.GetClipBoxesData();
        }

        public IRenderObjectBuilder EditNodeObject(uint iObjectId)
        {
            throw new NotImplementedException();
        }

        void ISceneControlProxy.SetClipPlaneSelection(uint clipPlaneId, bool isSelected)
        {
            _sceneControl.SetClipPlaneSelection(clipPlaneId, isSelected);
        }

        void ISceneControlProxy.ResetClipPlaneSelection()
        {
            _sceneControl.ResetClipPlaneSelection();
        }

        uint ISceneControlProxy.AddClipBox(IfcNodeId[] ids, Point3dfm point, Point3dfm normal)
        {
            // The scene's clip box id is converted to uint for this interface.
            return (uint)_sceneControl.AddClipBox(ids, point, normal);
        }

        uint ISceneControlProxy.AddClipBox(ClipBoxData clipBox)
        {
            return (uint)_sceneControl.AddClipBox(clipBox);
        }

        /// <summary>
        /// Returns the scene's integer result unchanged.
        /// </summary>
        int ISceneControlProxy.SetClipBoxSelection(uint clipBoxId, bool isSelected)
        {
            return _sceneControl.SetClipBoxSelection(clipBoxId, isSelected);
        }

        bool ISceneControlProxy.IsClipBoxSelected(uint clipBoxId)
        {
            return _sceneControl.IsClipBoxSelected(clipBoxId);
        }

        void ISceneControlProxy.DeleteSelectedClipBoxes()
        {
            _sceneControl.DeleteSelectedClipBoxes();
        }

        /// <summary>
        /// The real-view object calls forward unchanged to the scene.
        /// </summary>
        uint ISceneControlProxy.AddRealViewObject(
            double originX, double originY, double originZ, double yaw, double pitch)
        {
            return _sceneControl.AddRealViewObject(originX, originY, originZ, yaw, pitch);
        }

        void ISceneControlProxy.SelectRealViewObject(uint objectId)
        {
            _sceneControl.SelectRealViewObject(objectId);
        }

        void ISceneControlProxy.DeleteRealViewObject(
            uint objectId)
        {
            _sceneControl.DeleteRealViewObject(objectId);
        }

        void ISceneControlProxy.ResetRealViewObjectSelection()
        {
            _sceneControl.ResetRealViewObjectSelection();
        }

        void ISceneControlProxy.ClearRealViewObjects()
        {
            _sceneControl.ClearRealViewObjects();
        }

        bool ISceneControlProxy.ShowContextMenu()
        {
            // Returns false when wfh has no context menu, so the caller knows nothing was shown.
            if (wfh.ContextMenu == null)
                return false;

            // The menu items are rebuilt for the current state each time before the menu opens.
            RenderViewContextMenuDirector.Build(wfh, wfh.ContextMenu);

            // The menu opens at the mouse pointer.
            wfh.ContextMenu.Placement = PlacementMode.MousePoint;
            wfh.ContextMenu.IsOpen = true;

            return true;
        }

        void ISceneControlProxy.CloseContextMenu()
        {
            if (wfh.ContextMenu != null)
                wfh.ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// These IUpdateScene members either forward directly to the scene or go through the
        /// controller. The controller-bound ones check _disposed first.
        /// </summary>
        void IUpdateScene.SetCenterPoint(double x, double y, double z)
        {
            _sceneControl.SetCenterPoint(x, y, z);
        }

        void IUpdateScene.SetRenderOptions(RenderOptions options, MeasurementToolsSettings measureSets)
        {
            _sceneControl.SetRenderOptions(options, measureSets);
        }

        void IUpdateScene.SetCameraPosition(CameraPosition position)
        {
            // Routes to the scene's SetNewCameraPosition.
            _sceneControl.SetNewCameraPosition(position);
        }

        void IUpdateScene.AddTessellation(Tessellation tessellation)
        {
            _sceneControl.AddTessellation(tessellation);
        }

        void IUpdateScene.AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected)
        {
            _sceneControl.AddMeshes(node, localOrigin, modelPartPlacement, isVisible, isSelected);
        }

        void IUpdateScene.AddCollisionMeshes(IReadOnlyList<(Guid, MeshProperties, Tessellation)> meshes)
        {
            _sceneControl.AddCollisionMeshes(meshes);
        }

        void IUpdateScene.RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            _sceneControl.RemoveCollisionMeshes(ids);
        }

        void IUpdateScene.AddCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node, Vector3d localOrigin,
            ModelPartPlacement modelPartPlacement, double scaling)
        {
            _sceneControl.AddCloudPoints<T>(dataSource, modelPartCacheDirectory, node, localOrigin, modelPartPlacement,
                scaling);
        }

        void IUpdateScene.SetFps(float fps)
        {
            _sceneControl.SetFps(fps);
        }

        void IUpdateScene.SetObjectsLoading()
        {
            _sceneControl.SetObjectsLoading();
        }

        void IUpdateScene.RemoveMesh(IfcNodeId id)
        {
            _sceneControl.RemoveMesh(id);
        }

        void IUpdateScene.ColorMesh(IfcNodeId id, byte r, byte g, byte b, byte a)
        {
            // Custom colors and style colors use separate scene calls, each with its own removal
            // call. Clearing one does not go through the other.
            _sceneControl.SetCustomColor(id, r, g, b, a);
        }

        void IUpdateScene.UncolorMesh(IfcNodeId id)
        {
            _sceneControl.RemoveCustomColor(id);
        }

        void IUpdateScene.ColorMeshFromStyle(IfcNodeId id, byte r, byte g, byte b, byte a)
        {
            _sceneControl.SetStyleColor(id, r, g, b, a);
        }

        void IUpdateScene.UncolorMeshFromStyle(IfcNodeId id)
        {
            _sceneControl.RemoveStyleColor(id);
        }

        void IUpdateScene.SetMeshVisibility(IfcNodeId id, bool isVisible)
        {
            _sceneControl.SetVisible(id, isVisible);
        }

        MousePosIntersect.ObjectType IUpdateScene.SetMeshSelection(IfcNodeId id, bool select)
        {
            return _sceneControl.SetSelection(id, select);
        }

        public void SetEdgesColor(IfcNodeId id, byte r, byte g, byte b, byte a)
        {
            _sceneControl.SetEdgesColor(id, r, g, b, a);
        }

        public void SetDisplayMode(IfcNodeId id, DisplayMode displayMode)
        {
            _sceneControl.SetDisplayMode(id, displayMode);
        }

        public void SetCheckDepth(IfcNodeId id, bool isCheckDepth)
        {
            _sceneControl.SetCheckDepth(id, isCheckDepth);
        }

        void IUpdateScene.OnMeshesSelectionComplete(bool selected)
        {
            if (_disposed) return;
        }

        void IUpdateScene.ZoomToFit(IfcNodeId[] ids, bool force)
        {
            // An empty id array zooms to fit the whole scene; otherwise only the listed meshes are
            // fitted. A null array throws from Any.
            if (!ids.Any())
                _sceneControl.ZoomToFit();
            else
                _sceneControl.ZoomToFitForMeshesIds(ids, force);
        }

        public void ZoomToFitMesh(Point3dfm min, Point3dfm max)
        {
            _sceneControl.ZoomToFitSpecificArea(min, max);
        }

        public void CleanSingleMesh()
        {
            _sceneControl.RemoveCollisionMeshes(new List<Guid>());
        }

        uint IUpdateScene.AddTouchPoint(Point3dfm placement, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType,
            IfcNodeId nodeId)
        {
            // Returns 0 as the touch point id while the scene is uninitialized or disposed.
            if (_disposed) return 0;
            return _controller.AddTouchPoint(placement, colorScheme, touchPointType, nodeId);
        }

        void IUpdateScene.DeleteTouchPoint(uint touchPointId, IfcNodeId nodeId)
        {
            if (_disposed) return;
            _controller.DeleteTouchPoint(touchPointId, nodeId);
        }

        void IUpdateScene.SelectTouchPoint(uint touchPointId, bool showInList, IfcNodeId nodeId)
        {
            if (_disposed) return;
            _controller.SelectTouchPoint(touchPointId, showInList, nodeId);
        }

        void IUpdateScene.UnselectTouchPoint()
        {
            if (_disposed) return;
            _controller.UnSelectTouchPoint();
        }

        void IUpdateScene.SetTouchPointsVisibility(TouchPointType touchPointType, bool isVisible)
        {
            if (_disposed) return;
            _controller.SetTouchPointsVisibility(touchPointType, isVisible);
        }

        void IUpdateScene.SetTouchPointStatus(uint touchPointId, string statusName, IfcNodeId id)
        {
            if (_disposed) return;
            _controller.SetTouchPointStatus(touchPointId, statusName, id);
        }

        uint IUpdateScene.AddClipPlane(ClipPlane clipPlane)
        {
            if (_disposed) return 0;
            // Clip planes and clip boxes added through IUpdateScene go through the controller and
            // return id 0 when disposed.
            return _controller.AddClipPlane(clipPlane);
        }

        uint IUpdateScene.AddClipBox(ClipBoxData clipBox)
        {
            if (_disposed) return 0;
            return _controller.AddClipBox(clipBox);
        }

        void IUpdateScene.InvertClipPlane(uint clipPlaneId)
        {
            if (_disposed) return;
            _controller.InvertClipPlane(clipPlaneId);
        }

        void IUpdateScene.DeleteClipPlane(uint clipPlaneId)
        {
            if (_disposed) return;
            _controller.DeleteClipPlane(clipPlaneId);
        }

        void IUpdateScene.ClearClipPlanes()
        {
            if (_disposed) return;
            _controller.ClearClipPlanes();
        }

        void IUpdateScene.ClearClipBoxes()
        {
            if (_disposed) return;
            _controller.ClearClipBoxes();
        }

        List<ClipBoxData> IUpdateScene.GetClipBoxesData()
        {
            // Unlike its neighbours, this reads through the controller without checking _disposed.
            return _controller.GetClipBoxesData();
        }

        void IUpdateScene.DeleteSelectedClipBoxes()
        {
            if (_disposed) return;
            _controller.DeleteSelectedClipBoxes();
        }

        uint IUpdateScene.AddRealViewObject(
            double originX, double originY, double originZ, double yaw, double pitch)
        {
            // This skips the controller and the disposed check, just as delete and clear do below.
            return _sceneControl.AddRealViewObject(originX, originY, originZ, yaw, pitch);
        }

        void IUpdateScene.SelectRealViewObject(uint objectId, Guid photoId)
        {
            if (_disposed) return;
            // Selection goes through the controller with false for its second argument and the
            // photo id attached.
            _controller.SelectRealViewObject(objectId, false, photoId);
        }

        void IUpdateScene.DeleteRealViewObject(
            uint objectId)
        {
            _sceneControl.DeleteRealViewObject(objectId);
        }

        void IUpdateScene.ClearRealViewObjects()
        {
            _sceneControl.ClearRealViewObjects();
        }

        void IUpdateScene.Clear()
        {
            // Clears the scene's meshes through the scene's combined clear-and-update call.
            _sceneControl.ClearMeshesAndUpdate();
        }

        void IUpdateScene.UpdateBvh()
        {
            _sceneControl.UpdateBVH();
        }

        void IUpdateScene.UpdateAllowedVirtualOrigins()
        {
            _sceneControl.UpdateAllowedVirtualOrigins();
        }

        /// <summary>
        /// The panorama popup is shown only after the scene has entered panorama mode.
        /// </summary>
        public void EnterPanoramaMode()
        {
            _sceneControl.EnterPanoramaMode();
            Controller.RenderViewerViewModel.PopupsController.ShowPanoramaPopup();
        }

        public void AddSphericalPanoramaImage(System.Drawing.Bitmap bitmap, double[] rotationWxyz)
        {
            // rotationWxyz needs at least four elements in W, X, Y, Z order; each is narrowed to
            // float. A shorter array throws IndexOutOfRangeException.
            _sceneControl.AddSphericalPanoramaImage(bitmap,
                (float)rotationWxyz[0], (float)rotationWxyz[1], (float)rotationWxyz[2], (float)rotationWxyz[3]);
        }

        public void AddPerspectivePanoramaImage(
            System.Drawing.Bitmap bitmap,
            double[] rotationWxyz,
            double focalLengthMeters,
            double principalPointXPx,
            double principalPointYPx,
            double pixelWidthMeters,
            double pixelHeightMeters)
        {
            _sceneControl.AddPerspectivePanoramaImage(
                bitmap,
                (float)rotationWxyz[0], (float)rotationWxyz[1], (float)rotationWxyz[2], (float)rotationWxyz[3],
                focalLengthMeters, principalPointXPx, principalPointYPx, pixelWidthMeters, pixelHeightMeters);
        }

        public void SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud)
        {
            _sceneControl.SetPanoramaVisibilityFlags(hidePanoramaImage, hidePointCloud);
        }

        public void ExitPanoramaMode()
        {
            // Focus returns to the scene after panorama mode, so keyboard navigation resumes.
            _sceneControl.ExitPanoramaMode();
            FocusScene();
        }

        public IUpdateScene Update(bool forceUpdate = false)
        {
            // Each session raises the count, and its close callback lowers it. With two nested
            // sessions the count goes 1, 2, 1, 0, and only the last close draws, unless
            // forceUpdate was set.
            Interlocked.Increment(ref _sessionCount);
            _forceUpdate = forceUpdate;
            return new UpdateSceneSession(this, OnSceneUpdateSessionClosed);
        }

        public void UnloadModelPart(Guid modelPartId)
        {
            _sceneControl.UnloadModelPart(modelPartId);
        }

        private void OnSceneUpdateSessionClosed()
        {
            // Draws when the last open session closes, or at every close while the force flag is
            // set. The flag is then reset, so it forces at most one extra draw.
            if (Interlocked.Decrement(ref _sessionCount) == 0 || _forceUpdate)
            {
                _sceneControl?.Draw();
                _forceUpdate = false;
            }
        }

        public System.Drawing.Bitmap MakeScreenShot(int width, int height, bool transparentColor = false,
            ScreenshotOptions screenshotOptions = null,
            RenderOptions renderOptions = null)
        {
            // Rendering a screenshot at a custom size can change the viewport, so it is resized
            // back to the hosted control's current pixel size before returning.
            var bm = _sceneControl.MakeScreenBitmap(width, height, transparentColor, screenshotOptions, renderOptions);
            _sceneControl.Resize(WinFormsHostControl.Width, WinFormsHostControl.Height);
            return bm;
        }

        public void AddBitmapResource(System.Drawing.Bitmap bitmap, string textureId)
        {
            _sceneControl.AddBitmapResource(bitmap, textureId);
        }

        public void SetModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
        {
            _sceneControl.SetModelPartPlacement(modelPartId, placement);
        }

        public void SetModelPartScaling(Guid modelPartId, double scaling)
        {
            _sceneControl.SetModelPartScaling(modelPartId, scaling);
        }

        public void SetModelPartLocalOrigin(Guid modelPartId, Vector3d localOrigin)
        {
            _sceneControl.SetModelPartLocalOrigin(modelPartId, localOrigin);
        }

        public bool GetModelPartMovementLock(Guid modelPartId)
        {
            return _sceneControl.GetModelPartMovementLock(modelPartId);
        }

        public void SetModelPartMovementLock(Guid modelPartId, bool flag)
        {
            _sceneControl.SetModelPartMovementLock(modelPartId, flag);
        }

        public CameraPosition GetCurrentCameraPosition()
        {
            return _sceneControl.GetCurrentCameraPosition();
        }

        public NodeViewBox GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition)
        {
            return _sceneControl.GetMeshesViewBox(ids, isAbsolutePosition);
        }

        public NodeViewBox GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition)
        {
            return _sceneControl.GetObjectsBBox(iSelectedOnly, isAbsolutePosition);
        }

        public ClipPlane GetClipPlaneData(uint id)
        {
            return _sceneControl.GetClipPlaneData(id);
        }

        public List<ClipBoxData> GetClipBoxesData()
        {
            return _sceneControl.GetClipBoxesData();
        }

        private void AnnotationPopupOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var popup = (Popup)sender;
            var vm = (popup.DataContext as RemarkPopup)?.ViewModel;
            // A popup that is being edited, or that belongs to a new remark, stays open when it
            // loses keyboard focus.
            if (vm?.IsInEditMode == true || vm?.IsNewRemarkPopup == true)
            {
                return;
            }

            if (popup.IsOpen)
            {
                // The popup closes only when focus has left it entirely, no child dialog of the
                // object card is open, and focus is not on a context menu. Context menus open in
                // their own popup, so focus moving there would otherwise close the remark.
                if (!popup.IsKeyboardFocusWithin && vm?.ObjectCard.Interaction.GetIsChildDialogOpen() != true
                    && !(Keyboard.FocusedElement is System.Windows.Controls.ContextMenu))
                {
                    popup.IsOpen = false;
                    _controller.RenderViewerViewModel.PopupsController.HideRemarkPopup();
                }
            }
        }

        private void RemarkPopupLoaded(object sender, RoutedEventArgs e)
        {
            // The shared remarkPopup takes the data context of the element that just loaded, then
            // opens.
            remarkPopup.DataContext = ((FrameworkElement) sender).DataContext;
            remarkPopup.IsOpen = true;
            // Placement is queued on the dispatcher so that it runs after the popup has opened and
            // measured, not in the middle of the load event.
            Dispatcher.BeginInvoke(new Action(InvalidateRemarkPopupPlacement));
        }

        private void RemarkPopupUnLoaded(object sender, RoutedEventArgs e)
        {
            // Clearing the data context on unload stops the shared popup from showing a stale
            // remark.
            remarkPopup.DataContext = null;
            remarkPopup.IsOpen = false;
        }

        public void InvalidateRemarkPopupPlacement()
        {
            PositionRemarkPopup(remarkPopup);
        }

        private void PositionRemarkPopup(Popup remarkPopup)
        {
            if (airspaceOverlay == null)
            {
                return;
            }

            // The remark's view model gives the key into RemarkIds. A remark with no touch point
            // entry is not positioned at all.
            var vm = ((RemarkPopup) remarkPopup.DataContext).ViewModel;
            if (!_controller.RenderViewerViewModel.RemarkIds.TryGetValue(vm.Id, out var touchPointId))
                return;

            // The stored size is applied before positioning, because the flip test below uses the
            // popup's Height.
            ApplyRemarkPopupSize(remarkPopup, vm.Type.Id);

            // The scene reports the coordinates in device pixels. Dividing by the device transform
            // converts them to device-independent units; at 150% scaling, with M11 equal to 1.5, a
            // pixel x of 300 becomes 200.
            var remarkCoordinates = GetRemarkCoordinates(touchPointId);
            var offset = new Point(remarkCoordinates.X, remarkCoordinates.Y);

            var elementSource = PresentationSource.FromVisual(this);
            if (elementSource?.CompositionTarget != null)
            {
                offset.X = offset.X/elementSource.CompositionTarget.TransformToDevice.M11;
                offset.Y = offset.Y/elementSource.CompositionTarget.TransformToDevice.M22;
            }

            var parentSource = PresentationSource.FromVisual(airspaceOverlay.ParentWindow);
            if (parentSource?.CompositionTarget == null)
            {
                return;
            }

            // PointToScreen gives the overlay's top-left corner in device pixels.
            // TransformFromDevice turns that into device-independent screen units that line up
            // with the offset.
            var airspaceOverlayTopLeft = airspaceOverlay.PointToScreen(new Point(0, 0));
            var windowTopLeft = parentSource.CompositionTarget.TransformFromDevice.Transform(airspaceOverlayTopLeft);

            var top = windowTopLeft.Y + offset.Y;
            // If the popup would extend below the overlay, it flips above the point with a 20-unit
            // gap. For example, with top-left Y 100, offset Y 400, height 200 and overlay height
            // 450, the overflow is 150 > 0, so top becomes 100 + 400 - 200 - 20 = 280.
            if (top + remarkPopup.Height - (windowTopLeft.Y + airspaceOverlay.ActualHeight) > 0)
            {
                top = windowTopLeft.Y + offset.Y - remarkPopup.Height - 20;
            }

            // Both offsets are clamped at 0 so the popup never starts left of or above the screen
            // origin.
            remarkPopup.HorizontalOffset = Math.Max(0, windowTopLeft.X + offset.X);
            remarkPopup.VerticalOffset = Math.Max(0, top);
        }

        private Point2dim GetRemarkCoordinates(uint? touchPointId)
        {
            // When there is no touch point id, or the scene returns no coordinates, the centre of
            // the airspace overlay is used instead.
            var position = touchPointId.HasValue ? _sceneControl.GetTouchPointCoordinates(touchPointId.Value) : null;
            if (position == null)
            {
                position = new Point2dim();
                position.X = (int)(airspaceOverlay.ActualWidth / 2);
                position.Y = (int)(airspaceOverlay.ActualHeight / 2);
            }

            return position;
        }

        /// <summary>
        /// Each read of these properties creates a new ActionCommand around the private handler.
        /// </summary>
        public ICommand CodedUiHitTestCommand => new Microsoft.Xaml.Behaviors.Core.ActionCommand(CodedUiHitTest);

        public ICommand CodedUiGetCameraPositionCommand => new Microsoft.Xaml.Behaviors.Core.ActionCommand(CodedUiGetCameraPosition);

        public ICommand CodedUiSetDefaultRenderSizeCommand => new Microsoft.Xaml.Behaviors.Core.ActionCommand(CodedUiSetDefaultRenderSize);

        private void CodedUiHitTest()
        {
            // Clearing the result first makes a binding see a change even when the new result
            // equals the old one.
            CodedUiHitTestResult = string.Empty;

            var hitTestResult = new System.Text.StringBuilder();

            CodedUiHitTestMeshes(hitTestResult);
            CodedUiHitTestRemarks(hitTestResult);

            var hitTest = hitTestResult.ToString();
            // The literal "<empty>" is reported when neither mesh nor remark hits produced any
            // text.
            CodedUiHitTestResult = string.IsNullOrEmpty(hitTest) ? "<empty>" : hitTest;
        }

        private void CodedUiHitTestRemarks(System.Text.StringBuilder hitTestResult)
        {
            foreach (var touchPoint in _controller.TouchPoints)
            {
                var pos = GetRemarkCoordinates(touchPoint);
                var offset = new Point(pos.X, pos.Y);

                var elementSource = PresentationSource.FromVisual(this);
                if (elementSource?.CompositionTarget != null)
                {
                    offset.X = offset.X/elementSource.CompositionTarget.TransformToDevice.M11;
                    offset.Y = offset.Y/elementSource.CompositionTarget.TransformToDevice.M22;
                }

                // Finds the remark that owns this touch point. A default KeyValuePair means no
                // remark does, and that touch point is skipped.
                var remarkId = _controller.RenderViewerViewModel.RemarkIds.FirstOrDefault(r => r.Value == touchPoint);
                string remarkDescription;
                if (!remarkId.Equals(default(KeyValuePair<Guid, uint>)))
                {
                    // Newlines become spaces and semicolons are removed, because ';' separates
                    // fields in the output line. A remark item that cannot be found is reported as
                    // "<#newremark#>".
                    remarkDescription = _controller.RenderViewerViewModel.RemarksController.GetRemarkItem(remarkId.Key)?.Description
                                            .Replace(Environment.NewLine, " ").Replace(";", string.Empty)
                                        ?? "<#newremark#>";
                    hitTestResult.AppendLine($"Remark; {offset.X};{offset.Y}; {remarkDescription};");
                }
            }
        }

        private void CodedUiHitTestMeshes(System.Text.StringBuilder hitTestResult)
        {
            var meshesHitTest = new Dictionary<IfcNodeId, (List<Point> plusPoints, string title)>();
            var touchPointsHitTest = new Dictionary<int, Point>();
            var measurementToolHitTest = new Dictionary<(uint id, int id2), Point>();

            // The whole wfh area is sampled on a 5-unit grid, with one scene pick per sample. A
            // 470 by 660 area takes 94 by 132 picks.
            for (var y = 0; y < wfh.ActualHeight; y += 5)
            {
                for (var x = 0; x < wfh.ActualWidth; x += 5)
                {
                    var mousePosIntersect = _sceneControl.MousePos(x, y);
                    if (mousePosIntersect?.Type == MousePosIntersect.ObjectType.MEASUREMENT)
                    {
                        // Measurements are keyed by both ids. Later samples overwrite earlier
                        // ones, so each tool reports the last point where it was hit.
                        var measure = (mousePosIntersect.Id, mousePosIntersect.Id2);
                        measurementToolHitTest[measure] = new Point(x, y);
                    }
                    else if(mousePosIntersect?.Type == MousePosIntersect.ObjectType.TOUCH_POINT)
                    {
                        touchPointsHitTest[touchPointsHitTest.Keys.Count] = new Point(x, y);
                    }
                    else if (mousePosIntersect?.Type == MousePosIntersect.ObjectType.MESH || mousePosIntersect?.Type == MousePosIntersect.ObjectType.OBJECT_CONSTRUCTOR)
                    {
                        var meshId = mousePosIntersect.NodeId;
                        // Hits with no node id are ignored.
                        if (meshId == IfcNodeId.Empty)
                            continue;
                        var point = new Point(x, y);

                        if (meshesHitTest.TryGetValue(meshId, out var hitTest))
                        {
                            hitTest.plusPoints.Add(point);
                        }
                        else
                        {
                            // A mesh is recorded only once the objects tree knows its node. Until
                            // then, later hits on the same mesh try the lookup again.
                            var nodeState = _controller.RenderViewerViewModel.ObjectsTree.GetObjectNodeState(meshId);
                            if (nodeState != null)
                            {
                                var title = nodeState.Title.Replace(";", string.Empty);
                                meshesHitTest.Add(meshId, (new List<Point>{point}, title) );
                            }
                        }
                    }
                }
            }

            foreach (var meshId in meshesHitTest.Keys)
            {
                var meshHitTest = meshesHitTest[meshId];
                // Points are sorted by X+Y, and the first and last are reported as approximate
                // top-left and bottom-right corners. For (10,50), (40,20) and (30,60), the sums
                // are 60, 60 and 90, so the stable sort reports (10,50) and (30,60).
                var points = meshHitTest.plusPoints.OrderBy(p => p.X + p.Y).ToList();
                var topLeftPoint = points.First();
                var bottomRightPoint = points.Last();
                var meshHitTestResult = $"Object; {(int) topLeftPoint.X};{(int) topLeftPoint.Y};{(int) bottomRightPoint.X};{(int) bottomRightPoint.Y}; {meshHitTest.title};";
                hitTestResult.AppendLine(meshHitTestResult);
            }

            foreach (var key in measurementToolHitTest.Keys)
            {
                var point = measurementToolHitTest[key];
                var hitTest = $"MeasureTool; {(int) point.X};{(int) point.Y}; {key.id}; {key.id2};";
                hitTestResult.AppendLine(hitTest);
            }
        }

        private void CodedUiGetCameraPosition()
        {
            // This is reset to empty first, like the hit test result, so an unchanged camera
            // string is still seen as a new value.
            CodedUiCameraPosition = string.Empty;
            CodedUiCameraPosition = _controller.RenderViewerViewModel?.GetCameraPosition()?.ToString() ?? string.Empty;
        }

        private void CodedUiSetDefaultRenderSize()
        {
            // Pins the control to a fixed 470 by 660 size at the top-left, so automated runs see
            // the same render area.
            Width = 470;
            Height = 660;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
        }

        public void Dispose()
        {
            // Set first, so guarded IScene and IUpdateScene calls stop before any resource is
            // released.
            _disposed = true;

            if(_zoomTimer != null)
            {
                _zoomTimer.Stop();
                _zoomTimer.Dispose();
            }

            // The input and host event handlers are detached before the controls are disposed.
            WinFormsHostControl.MouseDown -= OnMouseDown;
            WinFormsHostControl.MouseUp -= OnMouseUp;
            WinFormsHostControl.MouseMove -= OnMouseMove;
            WinFormsHostControl.MouseWheel -= OnMouseWheel;
            WinFormsHostControl.MouseEnter -= OnMouseEnter;
            WinFormsHostControl.MouseLeave -= OnMouseLeave;
            WinFormsHostControl.HandleCreated -= ControlHandleCreated;
            WinFormsHostControl.SizeChanged -= ControlResize;
            WinFormsHostControl.Paint -= ControlPaint;

            wfh.KeyUp -= OnKeyUp;
            wfh.KeyDown -= OnKeyDown;

            // The WinForms control is disposed before its host, and the host's child and data
            // context are cleared.
            WinFormsHostControl.Dispose();
            wfh.DataContext = null;
            wfh.Child = null;
            wfh.Dispose();

            // Clears and disposes the airspace overlay.
            airspaceOverlay.DataContext = null;
            airspaceOverlay.Dispose();

            // Dropping DataContext and Content releases this view's references to the view model
            // and visual tree.
            DataContext = null;
            Content = null;

            (PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource)?.Dispose();

            // The controller is disposed before the scene, and the scene, which was created in the
            // constructor, is disposed last.
            _controller?.Dispose();
            _sceneControl.Dispose();
        }

        private void AirspaceOverlayOnInactivated(object sender, EventArgs e)
        {
            // When the overlay becomes inactive, any open remark popup is hidden.
            _controller.RenderViewerViewModel.PopupsController.HideRemarkPopup();
        }

        private void OnMoveAnnotationPopupDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The drag thumb sits inside the popup's template, so the popup is found by walking up
            // the parents. A thumb outside any popup does nothing.
            var popup = LayoutHelper.FindParent<Popup>(sender as FrameworkElement);
            if (popup == null)
            {
                return;
            }

            // Each drag delta is added to the current offsets, so the popup follows the thumb.
            var popupVerticalOffset = popup.VerticalOffset + e.VerticalChange;
            var popupHorizontalOffset = popup.HorizontalOffset + e.HorizontalChange;

            popup.VerticalOffset = popupVerticalOffset;
            popup.HorizontalOffset = popupHorizontalOffset;
        }

        private void OnResizeAnnotationPopupDragDelta(object sender, DragDeltaEventArgs e)
        {
            var popup = LayoutHelper.FindParent<Popup>(sender as FrameworkElement);
            if (popup == null)
            {
                return;
            }

            // The new size is clamped to the popup's limits. For example, width 300 with a change
            // of -150 and MinWidth 200 becomes 200.
            var width = popup.Width + e.HorizontalChange;
            var height = popup.Height + e.VerticalChange;

            if (width < popup.MinWidth)
            {
                width = popup.MinWidth;
            }

            if (width > popup.MaxWidth)
            {
                width = popup.MaxWidth;
            }

            if (height < popup.MinHeight)
            {
                height = popup.MinHeight;
            }

            if (height > popup.MaxHeight)
            {
                height = popup.MaxHeight;
            }

            popup.Width = width;
            popup.Height = height;
        }

        private void OnResizeAnnotationPopupDragCompleted(object sender, DragCompletedEventArgs e)
        {
            var popup = LayoutHelper.FindParent<Popup>(sender as FrameworkElement);
            // Only popups showing a RemarkPopup have their size stored, keyed by remark type id.
            var remarkPopup = popup.DataContext as RemarkPopup;
            if (remarkPopup == null)
            {
                return;
            }

            SaveRemarkPopupSize(remarkPopup.ViewModel.Type.Id, new RectS(0, 0, popup.Width, popup.Height));
        }

        private void SaveRemarkPopupSize(int remarkTypeId, RectS popupSize)
        {
            // A linear search finds the entry for this remark type. A new entry is added, or the
            // existing one's value is replaced.
            var item = RemarkPopupSizeByTypeId.FirstOrDefault(x => x.Key == remarkTypeId);
            if (item == null)
            {
                item = new PairS<int?, RectS>(remarkTypeId, popupSize);
                RemarkPopupSizeByTypeId.Add(item);
            }
            else
            {
                item.Value = popupSize;
            }

            // All serializable settings of this control are written out at once, after every
            // completed resize.
            SettingsSerializer.Current.Save(this);
        }

        private void ApplyRemarkPopupSize(Popup popup, int? remarkTypeId)
        {
            // Without a type id or a stored entry, the popup keeps its current size.
            var item = remarkTypeId.HasValue ? RemarkPopupSizeByTypeId.FirstOrDefault(x => x.Key == remarkTypeId)?.Value : null;
            if (item == null)
            {
                return;
            }

            // Width and height are checked separately against the popup's current limits. A stored
            // width in range is applied even when the stored height is out of range and ignored.
            if (item.Width >= popup.MinWidth && item.Width <= popup.MaxWidth)
            {
                popup.Width = item.Width;
            }

            if (item.Height >= popup.MinHeight && item.Height <= popup.MaxHeight)
            {
                popup.Height = item.Height;
            }
        }

        /// <summary>
        /// One entry per remark type id, holding that type's last resized popup rectangle; only
        /// width and height are used.
        /// </summary>
        private List<PairS<int?, RectS>> _remarkPopupSizeByTypeId = new List<PairS<int?, RectS>>();
        [SerializableSetting]
        public List<PairS<int?, RectS>> RemarkPopupSizeByTypeId
        {
            get
            {
                return _remarkPopupSizeByTypeId;
            }
            set
            {
                // A null from the serializer becomes an empty list, so lookups never see null.
                _remarkPopupSizeByTypeId = value ?? new List<PairS<int?, RectS>>();
            }
        }

        public string UniqueName
        {
            // A constant, so every instance returns the same name.
            get { return "RenderViewerView"; }
        }

        /// <summary>
        /// Adds nothing to the dictionary.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
    }
}

/*
 * Gives a WPF window a custom frame whose template supplies its own close, minimize, maximize,
 * restore and icon controls. The static constructor sets the default style key and also changes
 * the text-rendering defaults for every FrameworkElement in the process. Each instance listens for
 * system power changes and stops listening when it closes. It passes itself to
 * DwmDropShadow.DropShadowToWindow and attaches a WindowResizeBehavior once its native window
 * exists. OnApplyTemplate hooks the named template parts to virtual handlers, which call
 * SystemCommands. A single click on the icon opens the system menu and a double click closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Microsoft.Windows.Shell;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Pure window.
    /// </summary>
    public class PureWindow : Window
    {
        /// <summary>
        /// Registered with RegisterAttached but read and written through the instance Menu wrapper
        /// below; the default is null, so a template binding to it shows no menu until one is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty MenuProperty = DependencyProperty.RegisterAttached("Menu", typeof(Menu), typeof(PureWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public Menu Menu
        {
            get { return (Menu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        #region [ Public: API ]

        /// <summary>
        /// Runs once per process, before the first PureWindow is used. The three overrides beyond
        /// the style key target typeof(FrameworkElement), so every element in the application, not
        /// only this window, gets ClearType hinting, Display formatting mode and Fixed hinting mode
        /// unless it sets its own value.
        /// </summary>
        static PureWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PureWindow),
                new FrameworkPropertyMetadata(typeof(PureWindow)));
            RenderOptions.ClearTypeHintProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = ClearTypeHint.Enabled });
            TextOptions.TextFormattingModeProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = TextFormattingMode.Display });
            TextOptions.TextHintingModeProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = TextHintingMode.Fixed });
        }

        public PureWindow()
        {
            // SystemEvents.PowerModeChanged is a static event and holds a reference to this window
            // until the handler is removed, which is why the Closed handler on the next line
            // unsubscribes it.
            SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
            this.Closed += (s, e) => SystemEvents.PowerModeChanged -= this.SystemEvents_PowerModeChanged;
            // The resize behavior is attached in SourceInitialized rather than here because that
            // event is raised after the native window handle has been created.
            this.SourceInitialized += this.OnPureWindowSourceInitialized;

            DwmDropShadow.DropShadowToWindow(this);
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// A plain stored value; nothing in this class reads or writes it.
        /// </summary>
        public WindowState PreviousWindowState { get; set; }

        #endregion

        #region [ Methods ]

        private void OnPureWindowSourceInitialized(object sender, EventArgs e)
        {
            // A new behavior is attached each time SourceInitialized fires for this window, and it
            // is given the window itself.
            var ar = new WindowResizeBehavior(this);
            ar.Attach();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The string keys must match part names in the window's template. The handlers are
            // virtual, so a subclass changes what a button does by overriding its handler rather
            // than rebinding it here.
            this.BindEvent<Button>("btnClose", e => e.Click += this.btnClose_Click);
            this.BindEvent<Button>("btnMinimize", e => e.Click += this.btnMinimize_Click);
            this.BindEvent<Button>("btnMaximize", e => e.Click += this.btnMaximize_Click);
            this.BindEvent<Button>("btnRestoreDown", e => e.Click += this.btnRestore_Click);
            // The icon gets both a press handler and a release handler; the release handler is an
            // empty hook for subclasses.
            this.BindEvent<Image>("PART_Icon", e => e.MouseLeftButtonDown += this.btnIcon_MouseLeftButtonDown);
            this.BindEvent<Image>("PART_Icon", e => e.MouseUp += this.btnIcon_MouseLeftButtonUp);
        }

        /// <summary>
        /// Default click <see cref="Button"/>.
        /// </summary>
        protected virtual void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// Default click <see cref="Button"/>.
        /// </summary>
        protected virtual void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// Default click <see cref="Button"/>.
        /// </summary>
        protected virtual void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        /// <summary>
        /// Default click <see cref="Button"/>.
        /// </summary>
        protected virtual void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        /// <summary>
        /// Default click <see cref="Image"/>.
        /// </summary>
        protected virtual void btnIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above 1 means a double click, which closes the window. The return stops
            // the system menu from also opening.
            if (e.ClickCount > 1)
            {
                SystemCommands.CloseWindow(this);
                return;
            }
            var p = GetActualWindowTopLeftCorner();
            // The menu is placed at a fixed offset from the window's real corner; for a normal
            // window at Left 100 and Top 50 it opens at (106, 72).
            SystemCommands.ShowSystemMenu(this, new Point(p.X + 6, p.Y + 22));
        }

        /// <summary>
        /// Returns (Left, Top) for a normal window. When the window is maximized it returns the
        /// top-left of the working area of the screen that contains (Left, Top) instead; the
        /// coordinates are truncated to int for that lookup.
        /// </summary>
        private Point GetActualWindowTopLeftCorner()
        {
            var point = new Point(Left, Top);
            if (WindowState == WindowState.Maximized)
            {
                var bounds = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)Left, (int)Top));
                point.X = bounds.Left;
                point.Y = bounds.Top;
            }
            return point;
        }

        /// <summary>
        /// Default click <see cref="Image"/>.
        /// </summary>
        // ReSharper disable once MemberCanBeMadeStatic.Global
        protected virtual void btnIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        #region [ System: Handlers ]

        /// <summary>
        /// Only a resume from suspend forces a layout pass; other power modes are ignored.
        /// </summary>
        protected virtual void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                UpdateLayout();
            }
        }

        #endregion

        #region [ ResizeGrip ]

        /// <summary>
        /// Supplies the resize grip's brush for templates. No default is set and there is no change
        /// callback, so it has no effect until a template binds to it.
        /// </summary>
        public static readonly DependencyProperty ResizeGripForegroundProperty = DependencyProperty.RegisterAttached("ResizeGripForeground", typeof(Brush), typeof(PureWindow),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public Brush ResizeGripForeground
        {
            get { return (Brush)GetValue(ResizeGripForegroundProperty); }
            set { SetValue(ResizeGripForegroundProperty, value); }
        }

        #endregion
    }
}

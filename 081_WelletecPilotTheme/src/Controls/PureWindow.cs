/*
 * A borderless window that draws its own chrome from its template. Named close, minimize, maximize
 * and restore buttons call the WPF SystemCommands. The icon image opens the system menu on a
 * single click and closes the window on a double-click. It also adds a drop shadow, hands a
 * resizable window to WindowSizing once its native handle exists, and re-runs layout when the
 * machine resumes. WindowStateTrack follows WindowState, except that it holds its last value while
 * the window is minimized. The static constructor also changes text-rendering defaults for every
 * FrameworkElement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Shell;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Theme.Tools;
using SystemCommands = System.Windows.SystemCommands;

namespace Welletec.Pilot.Theme.Controls
{
    public class PureWindow : Window
    {
        public static readonly DependencyProperty StatusHeaderProperty;
        public static readonly DependencyProperty StatusHeaderTemplateProperty;
        /// <summary>
        /// Registered as attached, so SetIsPreviosActive and GetIsPreviosActive can use it on any
        /// element. Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsPreviosActiveProperty;
        public static readonly DependencyProperty CanCloseProperty;
        public static readonly DependencyProperty MenuProperty;
        public static readonly DependencyProperty WindowStateTrackProperty;
        public static readonly DependencyProperty ResizeGripForegroundProperty;

        public object StatusHeader
        {
            get { return GetValue(StatusHeaderProperty); }
            set { SetValue(StatusHeaderProperty, value); }
        }

        public DataTemplate StatusHeaderTemplate
        {
            get { return (DataTemplate)GetValue(StatusHeaderTemplateProperty); }
            set { SetValue(StatusHeaderTemplateProperty, value); }
        }

        public static void SetIsPreviosActive(DependencyObject element, bool value)
        {
            element.SetValue(IsPreviosActiveProperty, value);
        }

        public static bool GetIsPreviosActive(DependencyObject element)
        {
            return (Boolean)element.GetValue(IsPreviosActiveProperty);
        }

        public bool CanClose
        {
            get { return (bool)GetValue(CanCloseProperty); }
            set { SetValue(CanCloseProperty, value); }
        }

        /// <summary>
        /// MenuProperty is registered as attached, but this wrapper reads and writes it on the
        /// window itself.
        /// </summary>
        public Menu Menu
        {
            get { return (Menu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        public WindowState WindowStateTrack
        {
            get { return (WindowState)GetValue(WindowStateTrackProperty); }
            set { SetValue(WindowStateTrackProperty, value); }
        }

        // The title bar's content (026's MainView puts its main menu there).
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object),
            typeof(PureWindow), new PropertyMetadata(null));

        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        static PureWindow()
        {
            StatusHeaderProperty = DependencyProperty.Register("StatusHeader", typeof(object),
                typeof(PureWindow), new PropertyMetadata(null));

            StatusHeaderTemplateProperty = DependencyProperty.Register("StatusHeaderTemplate", typeof(DataTemplate),
                typeof(PureWindow), new PropertyMetadata(null));

            IsPreviosActiveProperty = DependencyProperty.RegisterAttached("IsPreviosActive", typeof(bool),
                typeof(PureWindow), new PropertyMetadata(false));

            CanCloseProperty = DependencyProperty.Register("CanClose", typeof(bool),
                typeof(PureWindow), new PropertyMetadata(true));

            MenuProperty = DependencyProperty.RegisterAttached("Menu", typeof(Menu),
                typeof(PureWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

            // The binding set in the constructor makes this property mirror WindowState. When the
            // incoming state is Minimized, the coerce callback keeps the value the property
            // already holds. Example: going from Maximized to Minimized leaves WindowStateTrack at
            // Maximized, and restoring sets it to whatever state the window returns to. The
            // changed callback does nothing.
            WindowStateTrackProperty =
                DependencyProperty.Register("WindowStateTrack",
                    typeof(WindowState), typeof(PureWindow),
                    new PropertyMetadata(WindowState.Normal,
                        (s, a) => { }, (s, a) =>
                        {
                            var window = (Window)s;
                            var state = (WindowState)a;
                            if (state == WindowState.Minimized)
                                return window.GetValue(WindowStateTrackProperty);
                            return state;
                        }));

            ResizeGripForegroundProperty = DependencyProperty.RegisterAttached("ResizeGripForeground", typeof(Brush), typeof(PureWindow), new FrameworkPropertyMetadata((PropertyChangedCallback)null));


            // Points DefaultStyleKey at PureWindow so the theme's PureWindow style and template
            // are used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PureWindow), new FrameworkPropertyMetadata(typeof(PureWindow)));

            //Optimize Rendering
            RenderOptions.ClearTypeHintProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = ClearTypeHint.Enabled });
            // This override and the two around it change defaults for every FrameworkElement, not
            // only this window, once PureWindow is first used. WPF allows one metadata override
            // per property and type, so no other code can override these three for
            // FrameworkElement.
            TextOptions.TextFormattingModeProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = TextFormattingMode.Display });
            TextOptions.TextHintingModeProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata { DefaultValue = TextHintingMode.Fixed });
        }


        /// <summary>
        /// WindowStyle None removes the system frame, leaving the template to draw the chrome. The
        /// power-mode handler receives the window as its first argument instead of capturing this.
        /// The binding uses the window as its own source, so WindowStateTrack follows WindowState.
        /// </summary>
        public PureWindow()
        {
            WindowStyle = WindowStyle.None;

            WeakEvents.SubscribePowerModeChanged<PureWindow>(this, (o, e) => o.OnPowerModeChanged(e));

            DwmDropShadow.DropShadowToWindow(this);

            SourceInitialized += OnSourceInitialized;

            this.SetBinding(WindowStateTrackProperty,
                new Binding("WindowState") { Source = this });
        }

        /// <summary>
        /// Only resizable windows are passed to WindowSizing, and only after the native window
        /// exists. ResizeMode.NoResize skips this step.
        /// </summary>
        void OnSourceInitialized(object sender, EventArgs e)
        {
            if (ResizeMode != ResizeMode.NoResize)
                WindowSizing.WindowInitialized(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.BindEvent<Button>("btnClose", e => e.Click += btnClose_Click);
            this.BindEvent<Button>("btnMinimize", e => e.Click += btnMinimize_Click);
            this.BindEvent<Button>("btnMaximize", e => e.Click += btnMaximize_Click);
            this.BindEvent<Button>("btnRestoreDown", e => e.Click += btnRestore_Click);
            // The icon gets two handlers. MouseUp fires for any mouse button and goes to the
            // overridable btnIcon_MouseLeftButtonUp, which is empty here.
            this.BindEvent<Image>("PART_Icon", e => e.MouseLeftButtonDown += btnIcon_MouseLeftButtonDown);
            this.BindEvent<Image>("PART_Icon", e => e.MouseUp += btnIcon_MouseLeftButtonUp);
        }

        protected virtual void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        protected virtual void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        protected virtual void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        protected virtual void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        /// <summary>
        /// A ClickCount above 1 closes the window and returns before the menu code. A single click
        /// opens the system menu at an offset of 6 and 22 from the corner computed by
        /// GetActualWindowTopLeftCorner.
        /// </summary>
        protected virtual void btnIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                SystemCommands.CloseWindow(this);
                return;
            }

            var topLeft = GetActualWindowTopLeftCorner();
            SystemCommands.ShowSystemMenu(this, new Point(topLeft.X + 6, topLeft.Y + 22));
        }

        /// <summary>
        /// Normally returns the window's Left and Top. When the window is maximized, it returns the
        /// top-left of the Windows Forms working area of the screen containing the point (Left,
        /// Top).
        /// </summary>
        private Point GetActualWindowTopLeftCorner()
        {
            var sysMenuCorner = new Point(Left, Top);
            if (WindowState == WindowState.Maximized)
            {
                var workingArea = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)Left, (int)Top));
                sysMenuCorner.X = workingArea.Left;
                sysMenuCorner.Y = workingArea.Top;
            }
            return sysMenuCorner;
        }

        protected virtual void btnIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Called through the weak subscription made in the constructor. Only Resume forces a
        /// layout pass, and other power-mode changes are ignored.
        /// </summary>
        protected void OnPowerModeChanged(PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                UpdateLayout();
            }
        }

        public Brush ResizeGripForeground
        {
            get { return (Brush)GetValue(ResizeGripForegroundProperty); }
            set { SetValue(ResizeGripForegroundProperty, value); }
        }
    }
}

/*
 * Notification popup bound to an INotificationsManager that sizes itself to half the primary
 * working area and pins itself to its bottom corner. It then fades out and closes unless the user
 * holds it open. A new notification or a mouse leave restarts the fade. Mouse enter stops it. An
 * empty tab collection starts a shorter fade. A mouse down sets StaysOpen, which stops the fade.
 * The _fadeoutStoryboard field is the shared state: while it is non-null a fade is running, and
 * FadeOutInactiveWindow will not start another.
 */
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Controls.Notifications
{
    public partial class NotificationWindow: Window
    {
        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register("StaysOpen", typeof(bool), typeof(NotificationWindow), new PropertyMetadata(false, StaysOpenChanged));

        /// <summary>
        /// Non-null only while a fade started by StartFadeOutAnimation is running; it is reset to
        /// null by StopFadeOutAnimation.
        /// </summary>
        private Storyboard _fadeoutStoryboard;
        private const int FADEOUT_DURATION = 6;
        private const int WINDOW_VERTICAL_MARGIN = 40;
        private readonly INotificationsManager _notificationsManager;

        public bool StaysOpen
        {
            get { return (bool) GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        static void StaysOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var window = (NotificationWindow) sender;
            // Only a change to true stops the fade. Turning StaysOpen back to false does not
            // restart it by itself.
            if (((bool) e.NewValue))
            {
                window.StopFadeOutAnimation();
            }
        }

        private int _visibilityDuration = 20;

        public NotificationWindow()
        {
            InitializeComponent();
            Loaded += NotificationWindowLoaded;
        }

        public NotificationWindow(INotificationsManager notificationsManager) 
            : this()
        {
            DataContext = notificationsManager ?? throw new ArgumentNullException(nameof(notificationsManager));
            _notificationsManager = notificationsManager;
            _notificationsManager.NotificationTabs.CollectionChanged += NotificationsTabsCollectionChanged;
            _notificationsManager.NewNotification += OnNewNotification;
            // OneWayToSource pushes StaysOpen into the manager's IsCapturedByUser, so the manager
            // learns that the user grabbed the window but cannot drive StaysOpen back.
            SetBinding(StaysOpenProperty, new Binding("IsCapturedByUser") { Mode = BindingMode.OneWayToSource});
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Detaching here keeps the manager's events from reaching a window that has closed and
            // stops the manager from holding a reference to it.
            _notificationsManager.NotificationTabs.CollectionChanged -= NotificationsTabsCollectionChanged;
            _notificationsManager.NewNotification -= OnNewNotification;
        }

        /// <summary>
        /// A new command is built on every get, and each one closes this window.
        /// </summary>
        public ICommand CloseCommand { get { return new DelegateCommand(Close);}}

        public int VisibilityDuration
        {
            get { return _visibilityDuration; }
            set { _visibilityDuration = value;}
        }

        void NotificationWindowLoaded(object sender, RoutedEventArgs e)
        {
            // For example, a working area 1040 tall gives a Height of 520 and a tab control
            // MaxHeight of 480. If the margin exceeds the height, the limit is removed instead.
            Height = (MonitorsHelper.GetPrimaryWorkingArea().Bottom - MonitorsHelper.GetPrimaryWorkingArea().Top)/2;
            double actualHeight = Height - WINDOW_VERTICAL_MARGIN;
            notificationsTabControl.MaxHeight = actualHeight >= 0 ? actualHeight : double.PositiveInfinity;

            Dispatcher.RunAsync(() =>
            {
                // Running at Background priority lets layout finish first, so ActualWidth is the
                // rendered width and the window never shrinks narrower afterwards.
                MinWidth = ActualWidth;
            }, System.Windows.Threading.DispatcherPriority.Background);

            FadeOutInactiveWindow();
        }

        private void NotificationsTabsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!_notificationsManager.NotificationTabs.Any())
            {
                // Uses shorter durations (2 and 1) than the normal VisibilityDuration and
                // FADEOUT_DURATION.
                StartFadeOutAnimation(2, 1);
            }
        }

        private void OnNewNotification(object sender, EventArgs e)
        {
            // Clearing the running fade first is what lets the queued FadeOutInactiveWindow pass
            // its guard and start a fresh full-length fade.
            StopFadeOutAnimation();
            Dispatcher.RunAsync(() =>
                {
                    FadeOutInactiveWindow();
                }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        void NotificationWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handler detaches itself, so it only ever sets StaysOpen once.
            PreviewMouseDown -= NotificationWindowPreviewMouseDown;
            StaysOpen = true;
        }

        void UpdatePosition()
        {
            Point pos = GetNotificationWindowPosition(this);
            Left = pos.X;
            Top = pos.Y;
        }

        private static Point GetNotificationWindowPosition(Window window)
        {
            var source = PresentationSource.FromVisual(window);
            if (source == null || source.CompositionTarget == null)
            {
                // Returns (0,0) when the window has no presentation source yet.
                return default(Point);
            }
            // Converts working-area device pixels into device-independent units. For example, at
            // 96 DPI a right edge of 1920 and a bottom of 1040, with a window 300 wide and 520
            // tall, gives (1620, 520).
            var matrix = source.CompositionTarget.TransformFromDevice;
            var screenResolution = MonitorsHelper.GetPrimaryWorkingArea();

            Point primaryRightBottom = matrix.Transform(new Point(screenResolution.Right, screenResolution.Bottom));
            Point primaryLeftTop = matrix.Transform(new Point(screenResolution.Left, screenResolution.Top));

            var x = MonitorsHelper.IsLeftTaskbar() ? primaryLeftTop.X : primaryRightBottom.X - window.ActualWidth;

            return new Point(x, primaryRightBottom.Y - window.ActualHeight);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            FadeOutInactiveWindow();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            StopFadeOutAnimation();
        }

        private void FadeOutInactiveWindow()
        {
            // Skips when the user holds the window open, when a fade is already running, or while
            // the pointer is over the window.
            if (StaysOpen || _fadeoutStoryboard != null || IsMouseOver)
            {
                return;
            }
            StartFadeOutAnimation(VisibilityDuration, FADEOUT_DURATION);
        }

        private void StartFadeOutAnimation(int visibilityDuration, int fadeoutDuration)
        {
            _fadeoutStoryboard = AnimationsHolder.GetWindowFadeoutAnimation(this, visibilityDuration, fadeoutDuration);
            // Completion closes the window. The storyboard is begun as controllable, so
            // StopFadeOutAnimation can cancel it.
            _fadeoutStoryboard.Completed += (s, a) =>
                {
                    Close();
                };
            _fadeoutStoryboard.Begin(this, true);
        }

        private void StopFadeOutAnimation()
        {
            if (_fadeoutStoryboard != null)
            {
                _fadeoutStoryboard.Stop(this);
                _fadeoutStoryboard = null;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Recomputing on every size change keeps the bottom edge anchored to the working area
            // as the content grows or shrinks.
            UpdatePosition();
        }
    }
}

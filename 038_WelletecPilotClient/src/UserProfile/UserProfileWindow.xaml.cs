/*
 * Code-behind for a user profile popup shown just below an element of its owner window. The
 * PlacementTarget attached property, set on an element inside the owner, is copied to that owner.
 * The popup reads it from Owner on every render size change and places itself inside the monitor's
 * working area. Losing activation closes the popup unless the view model asks to keep it open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using LayoutHelper = Welletec.Pilot.VisualElements.Tools.LayoutHelper;

namespace Welletec.Pilot.Client.UserProfile
{
    public partial class UserProfileWindow
    {
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.RegisterAttached("PlacementTarget", typeof(FrameworkElement), typeof(UserProfileWindow), new PropertyMetadata(null, OnPlacementTargetChanged));

        public static void SetPlacementTarget(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(PlacementTargetProperty, value);
        }

        public static FrameworkElement GetPlacementTarget(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(PlacementTargetProperty);
        }
        
        private static void OnPlacementTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting the value on the window below calls this handler again with the window as
            // sender; this check ends the chain there.
            if (sender is Window)
                return;

            var placementTarget = e.NewValue as FrameworkElement;
            if (placementTarget == null)
                return;

            var ownerWindow = LayoutHelper.FindParent<Window>(placementTarget);
            ownerWindow?.SetValue(PlacementTargetProperty, placementTarget);
        }
        
        public UserProfileWindow()
        {
            InitializeComponent();
        }

        private UserProfileViewModel ViewModel => DataContext as UserProfileViewModel;

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (ViewModel?.KeepPopupOpen == true)
                return;
            
            CloseCore();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            var point = GetActualWindowPosition();
            Left = point.X;
            Top = point.Y;
        }

        private Point GetActualWindowPosition()
        {
            // Without a placement target on the owner, the window goes to (0, 0).
            if (!(Owner.GetValue(PlacementTargetProperty) is FrameworkElement placementTarget))
                return default(Point);

            // PointToScreen gives device pixels, and dividing by the DPI scale gives the units
            // used by Left and Top: at scale 1.5, (300, 150) becomes (200, 100), and a target 30
            // high puts the top at 130.
            var scale = Dpi.GetScale();
            var screenPoint = placementTarget.PointToScreen(new Point(0, 0));
            var point = screenPoint;
            point.X /= scale;
            point.Y /= scale;
                
            point.Y += placementTarget.ActualHeight;

            var workingArea = MonitorsHelper.GetWorkingAreaForPoint(screenPoint);
            // Only the right and bottom edges are checked: a right edge at 1920 pixels is 1280 at
            // scale 1.5, so a 1200-wide window at x 200 overhangs by -120 and moves to x 80.
            var overHang = workingArea.Right/scale - (point.X + ActualWidth);
            if (overHang < 0)
                point.X += overHang;

            overHang = workingArea.Bottom/scale - (point.Y + ActualHeight);
            if (overHang < 0)
                point.Y += overHang;

            return point;
        }

        private void CloseUserProfileButtonClick(object sender, RoutedEventArgs e)
        {
            CloseCore();
        }

        private void CloseCore()
        {
            if (ViewModel != null)
            {
                ViewModel.IsUserProfileWindowVisible = false;
            }

            DataContext = null;
            // Close is passed to Dispatcher.RunAsync instead of being called inside the current
            // handler.
            Dispatcher.RunAsync(Close);
        }
    }
}

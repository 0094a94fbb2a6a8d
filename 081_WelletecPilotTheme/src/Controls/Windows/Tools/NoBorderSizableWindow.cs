/*
 * Lets a window whose template draws its own border be resized by dragging named edge lines and
 * corner rectangles. OnApplyTemplate stores the native handle and hooks the left-button-down event
 * of each named part it finds. Each handler passes a SizingAction to OnSize, which checks
 * IsBorderSizable, the mouse button and the window state. DragSize then hands the drag to the
 * system's sizing loop through SendMessage.
 */
namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Shapes;

    public class NoBorderSizableWindow : Window
    {
        [DllImport(
            "user32.dll",
            CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(
            IntPtr hWnd,
            uint msg,
            IntPtr wParam,
            IntPtr lParam);

        /// <summary>
        /// Win32 system-command and left-button-up message ids; SC_SIZE plus a SizingAction value
        /// tells the system sizing loop which edge or corner to move.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        private const int WM_LBUTTONUP = 0x0202;

        // Found at http://msdn.microsoft.com/en-us/library/aa969708.aspx
        private const int SC_SIZE = unchecked(0xF000);

        protected IntPtr CachedHandle { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handle is read once here and reused for every later drag. The parts below are
            // looked up by name, and BindEvent skips any the template lacks, so a template may
            // omit edges or corners.
            CachedHandle = new WindowInteropHelper(this).Handle;

            // Bind to the 4 edge lines and 4 corner rectangles:
            this.BindEvent<Line>(
                "lnSizeNorth",
                e => e.MouseLeftButtonDown += OnSizeNorth);

            this.BindEvent<Line>(
                "lnSizeSouth",
                e => e.MouseLeftButtonDown += OnSizeSouth);

            this.BindEvent<Line>(
                "lnSizeEast",
                e => e.MouseLeftButtonDown += OnSizeEast);

            this.BindEvent<Line>(
                "lnSizeWest",
                e => e.MouseLeftButtonDown += OnSizeWest);

            this.BindEvent<Rectangle>(
                "rectSizeNorthWest",
                e => e.MouseLeftButtonDown += OnSizeNorthWest);

            this.BindEvent<Rectangle>(
                "rectSizeNorthEast",
                e => e.MouseLeftButtonDown += OnSizeNorthEast);

            this.BindEvent<Rectangle>(
                "rectSizeSouthEast",
                e => e.MouseLeftButtonDown += OnSizeSouthEast);

            this.BindEvent<Rectangle>(
                "rectSizeSouthWest",
                e => e.MouseLeftButtonDown += OnSizeSouthWest);
        }

        private void OnSizeSouth(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.South);
        }

        private void OnSizeNorth(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.North);
        }

        private void OnSizeEast(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.East);
        }

        private void OnSizeWest(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.West);
        }

        private void OnSizeNorthWest(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.NorthWest);
        }

        private void OnSizeNorthEast(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.NorthEast);
        }

        private void OnSizeSouthEast(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.SouthEast);
        }

        private void OnSizeSouthWest(object sender, MouseButtonEventArgs e)
        {
            OnSize(SizingAction.SouthWest);
        }

        private void OnSize(SizingAction action)
        {
            // With IsBorderSizable false, presses on the border parts are ignored.
            if (!IsBorderSizable)
            {
                return;
            }

            // Resizing starts only while the left button is still down and the window is neither
            // maximized nor minimized.
            if (Mouse.LeftButton == MouseButtonState.Pressed && WindowState == WindowState.Normal)
            {
                DragSize(this.CachedHandle, action);
            }
        }

        /// <summary>
        /// Example: SouthEast is 8, so wParam becomes 0xF000 + 8 = 0xF008.
        /// </summary>
        private static void DragSize(IntPtr handle, SizingAction sizingAction)
        {
            SendMessage(handle, WM_SYSCOMMAND, SC_SIZE + (int)sizingAction, IntPtr.Zero);
            // Once the system command returns, a left-button-up message is sent to the same
            // window.
            SendMessage(handle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// The numeric values, not the declaration order, select the edge: West 1, East 2, North 3,
        /// NorthWest 4, NorthEast 5, South 6, SouthWest 7, SouthEast 8.
        /// </summary>
        public enum SizingAction
        {
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7
        }

        /// <summary>
        /// Defaults to true, so borders resize unless a style or caller turns this off.
        /// </summary>
        public static readonly DependencyProperty IsBorderSizableProperty =
            DependencyProperty.Register(
                nameof(IsBorderSizable),
                typeof(bool),
                typeof(NoBorderSizableWindow),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public bool IsBorderSizable
        {
            get => (bool)GetValue(IsBorderSizableProperty);
            set => SetValue(IsBorderSizableProperty, value);
        }

        /// <summary>
        /// Static accessors mirror the instance property for code that uses the attached-property
        /// pattern.
        /// </summary>
        public static void SetIsBorderSizable(NoBorderSizableWindow element, bool value)
        {
            element.SetValue(IsBorderSizableProperty, value);
        }

        public static bool GetIsBorderSizable(NoBorderSizableWindow element)
        {
            return (bool)element.GetValue(IsBorderSizableProperty);
        }
    }
}

/*
 * Lets a window without a system border still be resized by dragging named edge lines and corner
 * rectangles in its template. When the template is applied, the window handle is cached and each
 * of those eight elements gets a left-button-down handler. Every handler funnels into OnSize with
 * a direction. OnSize checks IsBorderSizable, the button state and the window state before
 * DragSize hands the drag to the system sizing loop through SendMessage. The handle is read here
 * once, and DragSize sends both of its messages to it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class NoBorderSizableWindow : Window
    {
        const int WM_SYSCOMMAND = 0x0112;
        const int WM_LBUTTONUP = 0x0202;
        private const int SC_SIZE = 0xF000;

        [System.Runtime.InteropServices.DllImport("user32.dll",
        CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Read once in OnApplyTemplate and reused as the target of every sizing message.
        /// </summary>
        protected IntPtr CachedHandle { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.CachedHandle = new WindowInteropHelper(this).Handle;

            // The lambda subscribes the element's left-button press to the handler for the edge or
            // corner its name gives.
            this.BindEvent<Line>("lnSizeNorth", e => e.MouseLeftButtonDown += this.OnSizeNorth);
            this.BindEvent<Line>("lnSizeSouth", e => e.MouseLeftButtonDown += this.OnSizeSouth);
            this.BindEvent<Line>("lnSizeEast", e => e.MouseLeftButtonDown += this.OnSizeEast);
            this.BindEvent<Line>("lnSizeWest", e => e.MouseLeftButtonDown += this.OnSizeWest);
            this.BindEvent<Rectangle>("rectSizeNorthWest", e => e.MouseLeftButtonDown += this.OnSizeNorthWest);
            this.BindEvent<Rectangle>("rectSizeNorthEast", e => e.MouseLeftButtonDown += this.OnSizeNorthEast);
            this.BindEvent<Rectangle>("rectSizeSouthEast", e => e.MouseLeftButtonDown += this.OnSizeSouthEast);
            this.BindEvent<Rectangle>("rectSizeSouthWest", e => e.MouseLeftButtonDown += this.OnSizeSouthWest);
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

        #region Nested Types

        /// <summary>
        ///     Size direction 
        /// </summary>
        public enum SizingAction
        {
            /// <summary>
            /// Values are added to SC_SIZE in DragSize and follow the Win32 sizing-edge codes: 1
            /// left, 2 right, 3 top, 4 top-left, 5 top-right, 6 bottom, 7 bottom-left, 8
            /// bottom-right. Renumbering any of them changes which edge the system drags.
            /// </summary>
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7
        }

        #endregion

        #region Help Method

        private void OnSize(SizingAction action)
        {
            // With IsBorderSizable false the presses are ignored and the window keeps its size.
            if (!this.IsBorderSizable)
            {
                return;
            }
            // Sizing only starts while the left button is still held and the window is neither
            // maximized nor minimized.
            if (Mouse.LeftButton == MouseButtonState.Pressed && this.WindowState == WindowState.Normal)
            {
                DragSize(this.CachedHandle, action);
            }
        }

        private static void DragSize(IntPtr handle, SizingAction sizingAction)
        {
            // The low bits of the command carry the edge, e.g. West (1) gives 0xF001 and SouthEast
            // (8) gives 0xF008. SendMessage runs synchronously, so the button-up below is only
            // sent after this sizing call returns.
            SendMessage(handle, WM_SYSCOMMAND, SC_SIZE + (int)sizingAction, IntPtr.Zero);
            SendMessage(handle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to true through the property metadata; it is read on each press, so a change
        /// takes effect on the next drag.
        /// </summary>
        public bool IsBorderSizable
        {
            get { return (bool)this.GetValue(IsBorderSizableProperty); }
            set { this.SetValue(IsBorderSizableProperty, value); }
        }

        #region Attached IsBorderSizable
        public static readonly DependencyProperty IsBorderSizableProperty = DependencyProperty.Register(
            "IsBorderSizable", typeof(bool), typeof(NoBorderSizableWindow),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Static accessor pair in the attached-property pattern, typed to this window class, so
        /// markup can set the value the same way as the instance property.
        /// </summary>
        public static void SetIsBorderSizable(NoBorderSizableWindow element, bool value)
        {
            element.SetValue(NoBorderSizableWindow.IsBorderSizableProperty, value);
        }
        public static bool GetIsBorderSizable(NoBorderSizableWindow element)
        {
            return (bool)element.GetValue(NoBorderSizableWindow.IsBorderSizableProperty);
        }
        #endregion

        #endregion
    }
}

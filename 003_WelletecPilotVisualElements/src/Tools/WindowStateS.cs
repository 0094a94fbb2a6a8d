using System;
using System.Windows;
using RectS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.RectS;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Serializable snapshot of a window's position, size and whether it is maximized.
    /// </summary>
    [Serializable]
    public class WindowStateS
    {
        public bool IsMaximized { get; set; }
        public RectS Rect { get; set; }

        public static WindowStateS Maximized
        {
            get { return new WindowStateS { IsMaximized = true }; }
        }

        /// <summary>
        /// Maximized; restored to the middle three quarters of the work area.
        /// </summary>
        public static WindowStateS DefaultWindowStateAndNormalStateSize
        {
            get
            {
                var area = SystemParameters.WorkArea;
                return new WindowStateS
                {
                    IsMaximized = true,
                    Rect = new RectS(area.Left + area.Width / 8, area.Top + area.Height / 8, area.Width * 3 / 4, area.Height * 3 / 4)
                };
            }
        }

        /// <summary>
        /// The window's current position and size; a size not set yet is the actual one.
        /// </summary>
        public static WindowStateS GetWindowState(Window window)
        {
            return new WindowStateS
            {
                IsMaximized = window.WindowState == WindowState.Maximized,
                Rect = new RectS(window.Left,
                                 window.Top,
                                 double.IsNaN(window.Width) ? window.ActualWidth : window.Width,
                                 double.IsNaN(window.Height) ? window.ActualHeight : window.Height)
            };
        }

        /// <summary>
        /// Nothing for a null state. A rectangle without size leaves the size; the position is
        /// used by a window placed manually (a centred window is centred when shown).
        /// </summary>
        public static void ApplyToWindow(Window window, WindowStateS state)
        {
            if (state == null)
                return;
            if (state.Rect != null)
            {
                if (state.Rect.Width > 0 && state.Rect.Height > 0)
                {
                    window.Width = state.Rect.Width;
                    window.Height = state.Rect.Height;
                }
                window.Left = state.Rect.X;
                window.Top = state.Rect.Y;
            }
            window.WindowState = state.IsMaximized ? WindowState.Maximized : WindowState.Normal;
        }
    }
}

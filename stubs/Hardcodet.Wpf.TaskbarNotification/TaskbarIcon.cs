// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon: the element that stands for the
// program's icon in the notification area (tooltip text, icon, context menu, balloons). The
// library shows it through the Windows shell (Shell_NotifyIcon); that shell is not here, so the
// icon keeps its state and shows nothing, balloons included.
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]
[assembly: XmlnsPrefix("http://www.hardcodet.net/taskbar", "tb")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Raised before the icon's context menu opens (on a right click on the icon).
        /// </summary>
        public static readonly RoutedEvent PreviewTrayContextMenuOpenEvent = EventManager.RegisterRoutedEvent(
            "PreviewTrayContextMenuOpen", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public event RoutedEventHandler PreviewTrayContextMenuOpen
        {
            add { AddHandler(PreviewTrayContextMenuOpenEvent, value); }
            remove { RemoveHandler(PreviewTrayContextMenuOpenEvent, value); }
        }

        /// <summary>
        /// The command a double click on the icon runs (the main windows bind their tray's default command).
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(
            "DoubleClickCommand", typeof(System.Windows.Input.ICommand), typeof(TaskbarIcon), new PropertyMetadata(null));

        public System.Windows.Input.ICommand DoubleClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        public string ToolTipText { get; set; }

        public Icon Icon { get; set; }

        public bool IsDisposed { get; private set; }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

/*
 * Registers two WPF attached properties for toolbars, each with static get and set accessors. The
 * first is a flag. The second is a line number whose change callback copies the new value into the
 * ToolBar's Band, so setting it moves the toolbar to that line of the tray.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.PluginLoader.ClientHost.Toolbar
{
    /// <summary>
    /// Marks the main window's toolbar for plug-in buttons (026's MainView: IsMainToolBar) and the
    /// line of the toolbar tray it stands on (MainToolBarLineNumber, the toolbar's Band).
    /// </summary>
    public static class MainToolBarHelper
    {
        /// <summary>
        /// Defaults to false and has no change callback, so setting it changes nothing by itself;
        /// only readers through GetIsMainToolBar see it.
        /// </summary>
        public static readonly DependencyProperty IsMainToolBarProperty =
            DependencyProperty.RegisterAttached("IsMainToolBar", typeof(bool), typeof(MainToolBarHelper), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to 0. WPF fires the callback only when the value actually changes, so a toolbar
        /// left at the default keeps its own Band. On elements that are not a ToolBar the value is
        /// stored but has no effect.
        /// </summary>
        public static readonly DependencyProperty MainToolBarLineNumberProperty =
            DependencyProperty.RegisterAttached("MainToolBarLineNumber", typeof(int), typeof(MainToolBarHelper),
                new PropertyMetadata(0, (d, e) =>
                {
                    if (d is ToolBar toolBar)
                        toolBar.Band = (int)e.NewValue;
                }));

        public static void SetIsMainToolBar(DependencyObject element, bool value)
        {
            element.SetValue(IsMainToolBarProperty, value);
        }

        public static bool GetIsMainToolBar(DependencyObject element)
        {
            return (bool)element.GetValue(IsMainToolBarProperty);
        }

        /// <summary>
        /// For example, setting 2 on a ToolBar fires the callback, which sets its Band to 2.
        /// </summary>
        public static void SetMainToolBarLineNumber(DependencyObject element, int value)
        {
            element.SetValue(MainToolBarLineNumberProperty, value);
        }

        public static int GetMainToolBarLineNumber(DependencyObject element)
        {
            return (int)element.GetValue(MainToolBarLineNumberProperty);
        }
    }
}

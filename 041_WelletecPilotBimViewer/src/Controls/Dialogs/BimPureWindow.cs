/*
 * The PureWindow counterpart of the bound dialog. It merges the shared dialog styles and, at
 * Loaded, binds DialogResult to CloseResult of an IDialogResultProvider content. It then turns
 * each change of that value into a CloseWithResult call.
 */
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.Windows.Tools;

namespace Welletec.Pilot.BimViewer.Controls.Dialogs
{
    public class BimPureWindow : PureWindow
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.Register("DialogResult", typeof(bool?), typeof(BimPureWindow),
                new PropertyMetadata(null, OnDialogResultChanged));
        public BimPureWindow()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("/Welletec.Pilot.Desktop;component/041/Controls/Themes/DialogWindows.xaml", System.UriKind.Relative) });
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Content is IDialogResultProvider)
            {
                SetBinding(DialogResultProperty, new Binding("CloseResult") { Source = Content });
            }
        }

        public new bool? DialogResult
        {
            get => (bool?)GetValue(DialogResultProperty);
            set => SetValue(DialogResultProperty, value);
        }

        /// <summary>
        /// A null new value is passed on as false, so a binding that resets CloseResult to null
        /// still calls CloseWithResult(false). The callback runs only when the value changes, so
        /// the default null never triggers it.
        /// </summary>
        private static void OnDialogResultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((BimPureWindow)sender).CloseWithResult((e.NewValue as bool?) ?? false);
        }
    }
}

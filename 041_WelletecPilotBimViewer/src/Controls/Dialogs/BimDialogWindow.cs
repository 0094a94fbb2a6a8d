/*
 * A dialog window whose result can be set through data binding. It merges the shared dialog
 * styles. Once loaded, if its Content implements IDialogResultProvider, it binds its own
 * DialogResult to the content's CloseResult, so each change the content makes is passed on to
 * Window.DialogResult.
 */
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Controls.Dialogs
{
    public class BimDialogWindow : DialogWindow
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.Register("DialogResult", typeof(bool?), typeof(BimDialogWindow),
                new PropertyMetadata(null, OnDialogResultChanged));
        public BimDialogWindow()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("/Welletec.Pilot.Desktop;component/041/Controls/Themes/DialogWindows.xaml", System.UriKind.Relative) });
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Content is IDialogResultProvider)
            {
                // The binding is made once, at Loaded, with the current Content as its source, so
                // Content that is replaced later keeps the old source.
                SetBinding(DialogResultProperty, new Binding("CloseResult") { Source = Content });
            }
        }

        public new bool? DialogResult
        {
            get => (bool?)GetValue(DialogResultProperty);
            set => SetValue(DialogResultProperty, value);
        }

        private static void OnDialogResultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as BimDialogWindow).SetNewDialogResult(e.NewValue as bool?);
        }

        private void SetNewDialogResult(bool? newValue)
        {
            // Setting Window.DialogResult on a window shown with ShowDialog closes it with that
            // result.
            base.DialogResult = newValue;
        }
    }
}

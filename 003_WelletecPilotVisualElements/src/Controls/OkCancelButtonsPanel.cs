using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// The OK and Cancel buttons at the foot of a dialog. OK is the default button: with an
    /// OkCommand it runs that command (which closes the dialog as it sees fit), without one it closes
    /// the dialog's window with DialogResult true. Cancel (also Esc) closes it with DialogResult
    /// false.
    /// </summary>
    public class OkCancelButtonsPanel : StackPanel
    {
        public static readonly DependencyProperty OkCommandProperty;

        private readonly Button _okButton;
        private readonly Button _cancelButton;

        static OkCancelButtonsPanel()
        {
            OkCommandProperty = DependencyProperty.Register("OkCommand", typeof(ICommand), typeof(OkCancelButtonsPanel),
                new PropertyMetadata(null, OnOkCommandChanged));
        }

        public OkCancelButtonsPanel()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;

            _okButton = new Button { Content = Properties.Resources.OkString, IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            _cancelButton = new Button { Content = Properties.Resources.CancelString, IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
            _okButton.Click += OnOkClick;
            _cancelButton.Click += OnCancelClick;

            Children.Add(_okButton);
            Children.Add(_cancelButton);
        }

        public ICommand OkCommand
        {
            get { return (ICommand)GetValue(OkCommandProperty); }
            set { SetValue(OkCommandProperty, value); }
        }

        private static void OnOkCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OkCancelButtonsPanel)d)._okButton.Command = (ICommand)e.NewValue;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // With a command the button runs it through its Command binding.
            if (OkCommand != null)
                return;

            CloseWindow(true);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        private void CloseWindow(bool dialogResult)
        {
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            // DialogResult can be set only on a window shown as a dialog; another window is closed.
            try
            {
                window.DialogResult = dialogResult;
            }
            catch (System.InvalidOperationException)
            {
                window.Close();
            }
        }
    }
}

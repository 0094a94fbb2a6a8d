/*
 * A read-only WPF text box that handles Ctrl+C itself. With text selected it copies the selection
 * through ClipboardHandler and marks the key handled. With nothing selected it runs the bound
 * OwnerCopyCommand. Losing focus clears the selection.
 */
#region

using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;

#endregion

namespace Welletec.Pilot.VisualElements.Controls.Markdown
{
    public class PlainMessageTextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty OwnerCopyCommandProperty = DependencyProperty.Register(
            "OwnerCopyCommand", typeof(ICommand), typeof(PlainMessageTextBox), new PropertyMetadata(default(ICommand)));

        public PlainMessageTextBox()
        {
            IsReadOnly = true;

            LostFocus += TextBoxLostFocus;
            PreviewKeyDown += OnPreviewKeyDown;
        }

        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Collapsing the selection here means a Ctrl+C pressed after focus returns, with no
            // new selection, goes to OwnerCopyCommand.
            SelectionStart = 0;
            SelectionLength = 0;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+C is not caught.
            if (keyEventArgs.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (!String.IsNullOrEmpty(SelectedText))
                {
                    ClipboardHandler.SetText(SelectedText);
                    keyEventArgs.Handled = true;
                    return;
                }

                // Handled stays false here, and CanExecute is not consulted; an unset command
                // means no call.
                OwnerCopyCommand?.Execute(null);
            }
        }

        public ICommand OwnerCopyCommand
        {
            get { return (ICommand) GetValue(OwnerCopyCommandProperty); }
            set { SetValue(OwnerCopyCommandProperty, value); }
        }
    }
}

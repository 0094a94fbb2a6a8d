/*
 * Holds what a message box view shows: title, message, button captions and which optional buttons
 * are visible. All of these are worked out once in the constructor from a MessageBoxButton value.
 * Every mode puts a caption on the Cancel button, so that button is the single button in OK mode
 * and the No button in YesNo mode. Only YesNoCancel shows a separate No button, whose command
 * records the press in IsNoPressed.
 */
using System.Windows;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Properties;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.Messagebox
{
    internal class MessageBoxModel : ITitleProvider
    {
        /// <summary>
        /// Only NoCommand sets this to true, and NoCommand exists only in YesNoCancel mode, so in
        /// every other mode it stays false.
        /// </summary>
        public bool IsNoPressed;
        public MessageBoxModel(string title, string message, MessageBoxButton messageBoxButton = MessageBoxButton.OK)
        {
            Title = title;
            Message = message;
            UpdateButtonCaptions(messageBoxButton);
            
        }

        /// <summary>
        /// For example, YesNo puts "Yes" on the Ok button and "No" on the Cancel button, with no
        /// separate No button. In OK mode the Ok button is hidden and the Cancel button carries the
        /// Ok text.
        /// </summary>
        private void UpdateButtonCaptions(MessageBoxButton messageBoxButton)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButton.OKCancel:
                    IsOkVisible = true;
                    IsNoVisible = false;

                    OkButtonCaption = Resources.OkString;
                    CancelButtonCaption = Resources.CancelString;
                    break;
                case MessageBoxButton.OK:
                    IsOkVisible = false;
                    IsNoVisible = false;
                    
                    CancelButtonCaption = Resources.OkString;
                    break;
                case MessageBoxButton.YesNoCancel:
                    IsOkVisible = true;
                    IsNoVisible = true;

                    OkButtonCaption = Resources.YesString;
                    NoButtonCaption = Resources.NoString;
                    CancelButtonCaption = Resources.CancelString;

                    NoCommand = new DelegateCommand(() => IsNoPressed = true);

                    break;
                case MessageBoxButton.YesNo:
                    IsOkVisible = true;
                    IsNoVisible = false;

                    OkButtonCaption = Resources.YesString;

                    CancelButtonCaption = Resources.NoString;
                    break;
            }
        }

        public string OkButtonCaption { get; private set; }
        public string CancelButtonCaption { get; private set; }
        public string NoButtonCaption { get; private set; }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsOkVisible { get; private set; }
        public bool IsNoVisible { get; private set; }

        /// <summary>
        /// Stays null unless the mode is YesNoCancel.
        /// </summary>
        public ICommand NoCommand { get; set; }
        public override string ToString()
        {
            return Title;
        }
    }
}

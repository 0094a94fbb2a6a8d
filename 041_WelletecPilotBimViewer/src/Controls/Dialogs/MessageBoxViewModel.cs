/*
 * View model for a message box with up to three buttons. The constructor picks which buttons are
 * visible and their captions from the MessageBoxButton value, then applies any caption overrides.
 * The commands report the chosen result through CloseView: Yes gives true, while No and Cancel
 * both give false, so IsNoPressed is the only way to tell No from Cancel.
 */
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.Dialogs
{
    public class MessageBoxViewModel : PropertyChangedBase, IDialogResultProvider
    {
        public MessageBoxViewModel(string message, MessageBoxButton buttonsType, string yesCaption = null, string noCaption = null, string cancelCaption = null)
        {
            Message = message;
            // Only YesNoCancel shows a separate No button; for YesNo the No answer is the Cancel
            // button, which UpdateButtonCaptions gives the No caption.
            IsNoButtonVisible = buttonsType == MessageBoxButton.YesNoCancel;
            IsCancelButtonVisible = buttonsType == MessageBoxButton.OKCancel || buttonsType == MessageBoxButton.YesNoCancel || buttonsType == MessageBoxButton.YesNo;
            UpdateButtonCaptions(buttonsType);
            // Overrides are applied after the defaults and whatever the button type. For example,
            // with YesNo a custom No label must be passed as cancelCaption, because noCaption only
            // labels the hidden No button.
            if (yesCaption != null)
            {
                OkButtonCaption = yesCaption;
            }
            if (noCaption != null)
            {
                NoButtonCaption = noCaption;
            }
            if (cancelCaption != null)
            {
                CancelButtonCaption = cancelCaption;
            }
        }

        /// <summary>
        /// Each of these getters builds a new DelegateCommand every time it is read.
        /// </summary>
        public ICommand YesCommandCommand => new DelegateCommand(() => CloseWithResult(true));

        public ICommand NoCommand => new DelegateCommand(() =>
        {
            IsNoPressed = true;
            CloseWithResult(false);
        });

        public ICommand CancelCommand => new DelegateCommand(() => CloseWithResult(false));

        private void CloseWithResult(bool result)
        {
            CloseView(result);
        }

        private void UpdateButtonCaptions(MessageBoxButton messageBoxButton)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButton.YesNo:
                    OkButtonCaption = Resources.YesString;
                    CancelButtonCaption = Resources.NoString;
                    break;
                case MessageBoxButton.OKCancel:
                    OkButtonCaption = Resources.OkString;
                    CancelButtonCaption = Resources.CancelString;
                    break;
                case MessageBoxButton.OK:
                    OkButtonCaption = Resources.OkString;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OkButtonCaption = Resources.YesString;
                    NoButtonCaption = Resources.NoString;
                    CancelButtonCaption = Resources.CancelString;
                    break;
            }
        }

        public string OkButtonCaption { get; private set; }
        public string CancelButtonCaption { get; private set; }
        public string NoButtonCaption { get; private set; }

        public string Message { get; private set; }
        public bool IsNoButtonVisible { get; set; }
        public bool IsCancelButtonVisible { get; set; }

        /// <summary>
        /// Set only by NoCommand and never reset, so it stays true after a No click.
        /// </summary>
        public bool IsNoPressed;

        public override string ToString()
        {
            return Message;
        }
    }
}

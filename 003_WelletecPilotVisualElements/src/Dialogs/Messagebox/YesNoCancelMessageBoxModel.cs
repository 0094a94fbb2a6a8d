/*
 * Holds the captions, title and message shown by a yes/no/cancel message box and records whether
 * No was chosen.
 */
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Dialogs.Messagebox
{
    public class YesNoCancelMessageBoxModel : PropertyChangedBase, ITitleProvider
    {
        public YesNoCancelMessageBoxModel(string title, string message, MessageBoxButton buttonsType, string yesButton, string noButton, string cancelButton)
        {
            Title = title;
            Message = message;
            OkButtonCaption = yesButton;
            NoButtonCaption = noButton;
            CancelButtonCaption = cancelButton;
            // IsEnable is true only for MessageBoxButton.YesNoCancel; every other button type
            // leaves it false.
            IsEnable = buttonsType == MessageBoxButton.YesNoCancel;

            // NoCommand only sets the public IsNoPressed field; because it is a field, the change
            // raises no property-change notification.
            NoCommand = new DelegateCommand(()=> { IsNoPressed = true; });
        }

        public string OkButtonCaption { get; private set; }
        public string CancelButtonCaption { get; private set; }
        public string NoButtonCaption { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public ICommand NoCommand { get; set; }
        public bool IsEnable { get; set; }
        public bool IsNoPressed;
    }
}

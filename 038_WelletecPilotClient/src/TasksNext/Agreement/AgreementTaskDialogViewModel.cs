/*
 * Dialog view model for an agreement task that adds a second way to confirm the dialog. Besides
 * the base dialog's own result handling, a separate command marks the result as Signed with the
 * virtual additional-request kind and closes the view. The chosen request kind leaves through
 * RaiseValidationCompleted as the result's action parameter, so the token receives both the action
 * and the kind whichever button closed the dialog.
 */
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;

namespace Welletec.Pilot.Client.TasksNext.Agreement
{
    internal class AgreementTaskDialogViewModel : TaskDialogViewModel
    {
        /// <summary>
        /// Starts as AddRegular and switches to AddVirtual only when the additional-requests
        /// command runs; it is read each time the validation result is raised.
        /// </summary>
        private SignatureRequestKind _requestKind;
        private readonly DelegateCommand _createAdditionalRequestsCommand;

        public AgreementTaskDialogViewModel(string fileName, IValidationCompleteToken validationCompleteToken, TaskDialogTitlesInfo titlesInfo)
            : base(fileName, validationCompleteToken, titlesInfo)
        {
            _createAdditionalRequestsCommand = new DelegateCommand(CreateAdditionalRequests);
            CreateAdditionalRequestsTitles = new DialogButtonTitleInfo(Resources.AddAdditionalSignaturesRequestsTitle, Resources.AddAdditionalSignaturesRequestsSubTitle);
            _requestKind = SignatureRequestKind.AddRegular;
        }

        public ICommand CreateAdditionalRequestsCommand => _createAdditionalRequestsCommand;
        public DialogButtonTitleInfo CreateAdditionalRequestsTitles { get; }

        public override void RaiseValidationCompleted()
        {
            var result = new TaskValidationResult(_resultAction, DoItForAll);
            result.ActionParameter = _requestKind;
            _validationCompleteToken.RaiseValidationCompleted(result);
        }

        /// <summary>
        /// Sets both fields before closing the view, so any result raised afterwards reports Signed
        /// together with the virtual request kind.
        /// </summary>
        private void CreateAdditionalRequests()
        {
            _requestKind = SignatureRequestKind.AddVirtual;
            _resultAction = TaskValidationAction.Signed;
            base.CloseView(true);
        }
    }
}

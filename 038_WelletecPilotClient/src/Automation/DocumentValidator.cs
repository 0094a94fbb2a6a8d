/*
 * Decides, through the dispatcher, whether a document may go on to get a new signature request,
 * and reports that decision through the validation token. A cancelled progress listener ends
 * validation. A document that already has signature requests or is signed can be routed to a
 * dialog that offers creating a new request or skipping the document. Every other case continues
 * with a regular request.
 */
namespace Welletec.Pilot.Client.Automation
{
    using System.Windows;
    using Welletec.Pilot.Client.Dialogs;
    using Welletec.Pilot.Client.Dialogs.TaskDialog;
    using Welletec.Pilot.Client.TasksNext.Agreement;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.VirtualFileSystem.GroupOperations;
    using Dialogs;

    internal class DocumentValidator : IDocumentValidator
    {
        private readonly IDialogService _dialogService;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProgressListener _progressListener;

        public DocumentValidator(IDialogService dialogService, IContextThreadDispatcher dispatcher, IProgressListener progressListener)
        {
            _dialogService = dialogService;
            _dispatcher = dispatcher;
            _progressListener = progressListener;
        }

        public void ValidateDocument(IDocumentObject document, IValidationCompleteToken validationCompleteToken, bool withShowSelectRequestTypeDialog)
        {
            // Everything below runs inside the dispatcher's Invoke, so the cancel check, the
            // dialog and the token calls all happen on the dispatcher's thread.
            _dispatcher.Invoke(() =>
            {
                if (_progressListener.IsCanceled)
                {
                    // A cancelled run ends here with FinishValidate, without checking the document
                    // or showing a dialog.
                    validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.FinishValidate);
                    return;
                }

                if (document.HasSignatureRequests() || document.IsSigned())
                {
                    if (withShowSelectRequestTypeDialog)
                    {
                        var titlesInfo = new TaskDialogTitlesInfo
                        {
                            Title = Properties.Resources.CreatingSignatureRequestsTitle,
                            SubTitle = string.Format(Properties.Resources.DocumentHasSignaturesConflictStringFormat, document.GetTitle()),
                            ContinueTitle = Properties.Resources.CreateNewSignatureRequestTitle,
                            ContinueSubtitle = Properties.Resources.CreateNewSignatureRequestSubTitle,
                            SkipTitle = Properties.Resources.SkipConflictedDocumentTitle,
                            SkipSubtitle = string.Empty
                        };

                        var viewModel = new AgreementTaskDialogViewModel(document.GetTitle(), validationCompleteToken, titlesInfo);

                        // The token goes to the dialog view model and is not raised here, so any
                        // result for this document is left to that view model.
                        _dialogService.ShowStandaloneDialog(viewModel, Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions.FixedSizeDialogOptions);
                        return;
                    }
                }

                // Reached for documents with no requests or signatures, and also for conflicting
                // ones when the dialog flag is false, so those conflicts are not asked about and a
                // regular request is added.
                var taskValidationResult = new TaskValidationResult(TaskValidationAction.ContinueValidate, true)
                {
                    ActionParameter = SignatureRequestKind.AddRegular
                };

                validationCompleteToken.RaiseValidationCompleted(taskValidationResult);
            });
        }
    }
}

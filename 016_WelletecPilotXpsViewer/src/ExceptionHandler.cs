/*
 * Turns an exception into a user-facing dialog by first unwrapping reflection wrappers and then
 * choosing a dialog by exception type. A missing signing certificate gets an error dialog carrying
 * the process name and a certificate dialog. IO and access errors get a plain message, and
 * anything else gets the full exception dialog. All output goes through the injected dialog
 * service.
 */
using System;
using System.IO;
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Dialogs.ActionDialogs;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.XpsViewer
{
    internal class ExceptionHandler
    {
        #region Services
        private readonly IDialogService _dialogService;
        #endregion

        #region Constructors
        public ExceptionHandler(IDialogService dialogService)
        {
            _dialogService = dialogService;

            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
            }

            _dialogService = dialogService;
        }
        #endregion
        #region Methods
        public void Process(Exception exception)
        {
            // Code invoked through reflection wraps the real error in TargetInvocationException,
            // so every layer is peeled off to let the type checks below see the underlying
            // exception.
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            if (ProcessCertificateExceptions(exception))
            {
                return;
            }

            if (exception is IOException)
            {
                _dialogService.ShowError(exception.Message, null, null);
                return;
            }
            
            if (exception is UnauthorizedAccessException)
            {
                _dialogService.ShowError(exception.Message, null, null);
                return;
            }

            // Only one level further down is searched; a certificate error nested deeper falls
            // through to the generic exception dialog.
            var innerException = exception.InnerException;
            if (innerException != null && ProcessCertificateExceptions(innerException))
            {
                return;
            }

            _dialogService.ShowException(exception);
        }


        private bool ProcessCertificateExceptions(Exception innerException)
        {
            if (innerException is CertificateNotFoundException)
            {
                // Passed as the third argument to ShowError, next to the message and process name.
                var button = new NoSigningCertificateDialog();
                var certificateNotFoundException = innerException as CertificateNotFoundException;
                _dialogService.ShowError(certificateNotFoundException.Message, certificateNotFoundException.ProcessName, button);
                return true;
            }
            return false;
        }
        #endregion
    }
}

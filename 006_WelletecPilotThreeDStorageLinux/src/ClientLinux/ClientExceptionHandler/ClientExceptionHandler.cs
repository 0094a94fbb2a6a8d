/*
 * Logs every exception it gets and unwraps reflection and container-resolution wrappers to reach
 * the underlying error. It then shows that error in a dialog, unless it is a transport,
 * server-license or version-match exception; those are only logged.
 */
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Reflection;
using Welletec.Pilot.Transport;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using log4net;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.ClientExceptionHandler
{
    public class ClientExceptionHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientExceptionHandler));

        private readonly IDialogService _dialogService;

        public ClientExceptionHandler(IDialogService dialogService, IContextWrapper contextWrapper)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public void Process(Exception exception)
        {
            Logger.Error(exception);
            // Loops because reflection calls can nest, so several wrapper layers may hide the real
            // error; a layer with no inner exception is kept as the error itself.
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            // Only one resolution-failure layer is removed, and only after the reflection
            // wrappers, so a reflection wrapper inside it is not unwrapped again.
            if (exception is Unity.ResolutionFailedException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            if (exception is TransportException)
            {
                return;
            }
            if (exception is ServerLicenseException)
            {
                return;
            }
            if (exception is VersionMatchException)
            {
                return;
            }

            _dialogService.ShowExceptionDialog(exception);
        }
    }
}

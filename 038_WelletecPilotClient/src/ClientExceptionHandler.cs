using System;
using System.Reflection;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Shows the client's unhandled exceptions. An exception that says the server no longer
    /// accepts the user's credentials raises RequestAuth (the application asks for them again)
    /// instead of a dialog; transport, licence and version errors are only logged, the connection
    /// view reports them.
    /// </summary>
    public class ClientExceptionHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientExceptionHandler));

        private readonly IDialogService _dialogService;

        public ClientExceptionHandler(IDialogService dialogService, IContextWrapper contextWrapper)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public event EventHandler RequestAuth;

        public void Process(Exception exception)
        {
            Logger.Error(exception);
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            if (exception is Unity.ResolutionFailedException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            // The same rule as the connection view's: the transport's UnauthorizedException, or an
            // access denial caused by it, asks for the credentials again.
            if (exception is UnauthorizedException ||
                exception is UnauthorizedAccessException && exception.InnerException is UnauthorizedException)
            {
                RequestAuth?.Invoke(this, EventArgs.Empty);
                return;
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

            _dialogService.ShowException(exception);
        }
    }
}

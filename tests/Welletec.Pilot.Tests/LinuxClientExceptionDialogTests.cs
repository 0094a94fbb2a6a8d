/*
 * Runs the Linux client's exception handler over a real dialog service in a headless Avalonia app.
 * A transport error and a licence error, each inside a wrapper exception, must open no dialog. An
 * InvalidOperationException inside a TargetInvocationException must open the exception dialog with
 * its own message. Dispatcher.UIThread.RunJobs runs queued UI work before each check, so anything
 * the handler posts to the UI thread has run by the assertions.
 */
using System;
using System.Reflection;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ThreeDStorageLinux;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog;
using Welletec.Pilot.Transport;
using Xunit;
using Handler = Welletec.Pilot.ThreeDStorageLinux.ClientLinux.ClientExceptionHandler.ClientExceptionHandler;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The Linux client's unhandled exceptions (006) as its App joins them: 006's
    /// ClientExceptionHandler hands them to the client's dialog service, which opens 006's
    /// exception dialog.
    /// </summary>
    public class LinuxClientExceptionDialogTests
    {
        /// <summary>
        /// AvaloniaFact runs the test on the headless Avalonia UI thread.
        /// </summary>
        [AvaloniaFact]
        public void An_exception_reaches_the_exception_dialog_unwrapped_but_transport_and_licence_errors_do_not()
        {
            // The product name given here becomes the start of the dialog title, as in
            // "Pilot-Storage - Exception".
            var dialogs = new LinuxDialogService("Pilot-Storage", null);
            var handler = new Handler(dialogs, null);

            handler.Process(new TargetInvocationException(new TransportException("no server")));
            handler.Process(new Unity.ResolutionFailedException(typeof(object), null, "resolve", new ServerLicenseException("no licence")));
            Dispatcher.UIThread.RunJobs();
            // LastDialog is still null, so neither of the first two exceptions opened a dialog.
            Assert.Null(dialogs.LastDialog);

            handler.Process(new TargetInvocationException(new InvalidOperationException("broken")));
            Dispatcher.UIThread.RunJobs();

            var dialog = Assert.IsType<ExeptionDialogView>(dialogs.LastDialog);
            // The view model shows the inner exception's message, not the wrapper's.
            Assert.Equal("broken", Assert.IsType<ExceptionDialogViewModel>(dialog.DataContext).Message);
            Assert.Equal("Pilot-Storage - Exception", dialog.Title);
            Assert.True(dialog.IsVisible);
        }
    }
}

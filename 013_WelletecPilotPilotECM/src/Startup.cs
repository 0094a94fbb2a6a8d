/*
 * Process entry point for the application. The static constructor runs before Main, so the logger
 * is in place and the unhandled and unobserved task exception handlers are hooked before the App
 * is created and run. Unhandled exceptions are logged and shown in a message box, while unobserved
 * task exceptions are only logged.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VirtualFileSystem;
using log4net;

namespace Welletec.Pilot.PilotECM
{
    /// <summary>
    /// Startup
    /// </summary>
    public class Startup
    {
        private static readonly ILog Logger;

        static Startup()
        {
            Logger = LogManager.GetLogger(typeof(Startup));
            // The subscription runs after the logger is assigned, because both handlers use it.
            SubscribeOnUnhandledExceptions();
        }

        /// <summary>
        /// WPF requires its UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        public static void Main()
        {
            var application = new App();
            // Loads the App's markup before Run starts the dispatcher loop.
            application.InitializeComponent();
            application.Run();
        }

        private static void SubscribeOnUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                try
                {
                    // An IOException from logging is swallowed, so the message box is still shown.
                    Logger.Error(e.ExceptionObject);
                }
                catch (IOException)
                {

                }

                // A thrown object that is not an Exception falls back to ToString.
                string message = e.ExceptionObject is Exception ? ((Exception)e.ExceptionObject).Message : e.ExceptionObject.ToString();
                MessageBox.Show(Resources.UnexpectedError + Environment.NewLine + message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            };

            TaskScheduler.UnobservedTaskException += (sender, e) => 
            {
                // Marking the exception observed keeps the runtime's unobserved-task-exception
                // policy from acting on it. It is only logged.
                e.SetObserved();
                try
                {
                    Logger.Error(e.ToString(), e.Exception);
                }
                catch (IOException)
                {

                }
            };
        }

        private static void HandleFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            AppDomain.CurrentDomain.FirstChanceException -= HandleFirstChanceException;
            try
            {
                if (e.Exception is OperationCanceledException)
                    return;

                Logger.Warn(e.ToString(), e.Exception);
            }
            catch (IOException)
            {
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
            }
        }
    }
}

/*
 * Serves as the application entry point and wires process-wide exception logging before the WPF
 * application starts. The static constructor runs before Main, creating the logger and subscribing
 * both handlers, so failures during App construction are already covered. Unhandled domain
 * exceptions are logged and then shown to the user in an error box. Unobserved task exceptions are
 * only logged.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Welletec.Pilot.XpsViewer.Properties;

namespace Welletec.Pilot.XpsViewer
{
    public class Startup
    {
        private static readonly ILog Logger;

        static Startup()
        {
            Logger = LogManager.GetLogger(typeof (Startup));
            SubscribeOnUnhandledExceptions();
        }

        /// <summary>
        /// WPF requires its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private static void SubscribeOnUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // if a crash log writing exception occured, due to IOException(s), ignore it. 
                try
                {
                    Logger.Error(e.ExceptionObject);
                }
                catch (IOException)
                {}

                // ExceptionObject may be any object, so only real Exception instances contribute
                // their Message and anything else falls back to ToString.
                var exObject = e.ExceptionObject is Exception ? ((Exception)e.ExceptionObject).Message : e.ExceptionObject.ToString();
                MessageBox.Show(Resources.UnexpectedError + Environment.NewLine + exObject, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            };

            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                // Marking the exception as observed keeps the runtime's unobserved-task escalation
                // policy from acting on it.
                e.SetObserved();

                // if a crash log writing exception occured, due to IOException(s), ignore it. 
                try
                {
                    Logger.Error(e.ToString(), e.Exception);
                }
                catch (IOException)
                {}
            };
        }

        private static void HandleFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            AppDomain.CurrentDomain.FirstChanceException -= HandleFirstChanceException;
            try
            {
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

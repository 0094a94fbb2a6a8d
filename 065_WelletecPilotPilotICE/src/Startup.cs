using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.Properties;
using log4net;

namespace Welletec.Pilot.PilotICE
{
    public class Startup
    {
        private static readonly ILog Logger;
        /// <summary>
        /// The static constructor runs before Main, so the handlers are attached before the App is
        /// created.
        /// </summary>
        static Startup()
        {
            Logger = LogManager.GetLogger(typeof (Startup));
            SubscribeOnUnhandledExceptions();
        }

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment. MultiDomainHost shares
        /// strong-named assemblies across app domains.
        /// </summary>
        [STAThread]
        [System.LoaderOptimization(System.LoaderOptimization.MultiDomainHost)]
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
                // If the log file is unavailable the IOException is swallowed, so the user still
                // sees the message box.
                try
                {
                    Logger.Error(e.ExceptionObject);
                }
                catch (IOException)
                {}
                // ExceptionObject is not always an Exception, so other objects fall back to
                // ToString.
                var exceptionMessage = e.ExceptionObject is Exception
                    ? ((Exception)e.ExceptionObject).Message
                    : e.ExceptionObject.ToString();
                MessageBox.Show($"{Resources.UnexpectedError}{Environment.NewLine}{exceptionMessage}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            };
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                // Marking the exception observed stops the runtime from escalating it when the
                // task is finalized.
                e.SetObserved();
                try
                {
                    Logger.Error(e.ToString(), e.Exception);
                }
                catch (IOException)
                {
//ignore file error
                }
            };
        }

        private static void HandleFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // Unsubscribing while logging keeps exceptions raised by the logger from re-entering
            // this handler. The finally block always re-attaches it.
            AppDomain.CurrentDomain.FirstChanceException -= HandleFirstChanceException;
            try
            {
                Logger.Warn(e.ToString(), e.Exception);
            }
            catch (IOException)
            {
//ignore file error
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
            }
        }

        public Startup() { }
    }
}

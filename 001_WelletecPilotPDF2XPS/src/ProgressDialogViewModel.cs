/*
 * Runs a string-producing function on a background task and then closes its view, passing true
 * only when the function returned non-null. It must be created on the UI thread, because it
 * captures that thread's dispatcher, and every close request is posted there. A request is skipped
 * once the owner has set IsClosed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PDF2XPS
{
    internal class ProgressDialogViewModel
    {
        private readonly IView _view;
        /// <summary>
        /// The field initializer captures the dispatcher of the thread that runs the constructor.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private PdfToXpsLicenseException _exception;

        public ProgressDialogViewModel(IView view)
        {
            _view = view;
        }

        public string Result { get; private set; }
        public bool IsClosed { get; set; }

        /// <summary>
        /// Because the method is async void, an exception rethrown out of the task surfaces at the
        /// await on the captured context and never reaches the caller of Run.
        /// </summary>
        public async void Run(Func<string> func)
        {
            Result = await Task<string>.Factory.StartNew(() =>
            {
                try
                {
                    return func();
                }
                catch (PdfToXpsLicenseException ex)
                {
                    // A license failure is stored and the view closed with false, then it is
                    // rethrown wrapped with the PDF2XPS title and the state-specific message.
                    _exception = ex;
                    CloseView(false);
                    throw new ExpectedExtensionException(
                        Welletec.Pilot.PDF2XPS.Properties.Resources.PDF2XPS,
                        ResourcesHelper.GetLicenseExceptionText(ex.LicenseState),
                        ex);
                }
                catch (Exception)
                {
                    CloseView(false);
                    throw;
                }
            });

            if (_exception == null)
            {
                // A null result closes with false and any other string closes with true.
                CloseView(Result != null);
            }
        }

        private void CloseView(bool result)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is read when the posted action runs, so a view the owner has already
                // marked closed is not closed again.
                if (!IsClosed)
                {
                    _view.CloseView(result);
                }
            }));
        }
    }
}

/*
 * Shows an Avalonia window as a non-modal dialog whose result arrives through a task. The caller
 * awaits ShowDialog; code in the window calls CloseWithResult to store a value and close it. The
 * Closed handler then completes the task with that value, or with the default of TResult when none
 * was set.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools
{
    public class PilotDialog : Window
    {
        private object _dialogResult;
        public void CloseWithResult(object dialogResult)
        {
            _dialogResult = dialogResult;
            Close();
        }

        protected PilotDialog()
        {
        }

        public Task<TResult> ShowDialog<TResult>()
        {
            RaiseEvent(new RoutedEventArgs(WindowOpenedEvent));
            EnsureInitialized();
            IsVisible = true;
            // A NaN Width or Height means no explicit size was set, so that dimension keeps the
            // current client size.
            var idealSize = new Size(
                double.IsNaN(Width) ? ClientSize.Width : Width,
                double.IsNaN(Height) ? ClientSize.Height : Height);
            if (idealSize != this.ClientSize)
            {
                this.ClientSize = idealSize;
            }
            UpdateLayout();
            
            var result = new TaskCompletionSource<TResult>();
            ShowActivated = true;
            this.Show();
            EventHandler onClosed = null;
            onClosed = (sender, e) =>
            {
                // The stored object is cast to TResult, so it must be of that type. The handler
                // removes itself, so it completes the task only once.
                result.SetResult((TResult)(_dialogResult ?? default(TResult)));
                ((Window) sender).Closed -= onClosed;
            };
            Closed += onClosed;
            return result.Task;
        }
    }
}

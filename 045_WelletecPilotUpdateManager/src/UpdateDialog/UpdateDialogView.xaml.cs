/*
 * Update prompt window. When it closes with any DialogResult other than true, which covers both
 * false and null, it schedules a reminder through a DelayedExecutor set to one hour. The reminder
 * brings back an open dialog or shows a new one.
 */
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.UpdateManager.UpdateDialog
{
    /// <summary>
    /// Interaction logic for UpdateDialogView.xaml
    /// </summary>
    public partial class UpdateDialogView : DialogWindow
    {
        public UpdateDialogView()
        {
            InitializeComponent();
            Closed += UpdateDialogView_Closed;
        }

        private void UpdateDialogView_Closed(object sender, EventArgs e)
        {
            if (DialogResult != true) // если окно закрыли не по кнопке "Перезапустить", делаем напоминание
            {
                // Each new dialog subscribes to Closed in its constructor, so the reminder keeps
                // coming back until the user confirms.
                var executor = new DelayedExecutor(TimeSpan.FromHours(1));
                executor.Schedule(() =>
                {
                    // An existing dialog is activated rather than opening a second copy; otherwise
                    // a new one reuses this DataContext.
                    var window = Application.Current.Windows.OfType<UpdateDialogView>().FirstOrDefault();
                    if (window != null)
                        window.Activate();
                    else
                        new UpdateDialogView {DataContext = DataContext}.ShowDialog();
                });
            }
        }
    }
}

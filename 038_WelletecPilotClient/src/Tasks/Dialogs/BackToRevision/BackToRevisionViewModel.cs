using System;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.BackToRevision
{
    /// <summary>
    /// Asks for a new deadline and a comment before a task goes back to work (TaskReturningHandler):
    /// OK closes the dialog with true, Cancel with false. No deadline means none.
    /// </summary>
    public class BackToRevisionViewModel : PropertyChangedBase, ITitleProvider
    {
        private DateTime? _deadline;
        private string _comment;

        public BackToRevisionViewModel(string title, string taskTitle)
        {
            Title = title;
            TaskTitle = taskTitle;
            OkCommand = new DelegateCommand(() => CloseView(true));
            CancelCommand = new DelegateCommand(() => CloseView(false));
        }

        public string Title { get; }

        public string TaskTitle { get; }

        public DateTime? Deadline
        {
            get { return _deadline; }
            set
            {
                _deadline = value;
                NotifyOfPropertyChange(() => Deadline);
            }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                NotifyOfPropertyChange(() => Comment);
            }
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }
    }
}

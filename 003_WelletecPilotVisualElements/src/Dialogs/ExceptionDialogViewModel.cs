using System.Windows.Media;
using Caliburn.Micro;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    /// <summary>
    /// What an error or exception dialog shows: title, icon, level, message, details and the log
    /// folder, as ExceptionDialogViewModelBuilder fills them in.
    /// </summary>
    public class ExceptionDialogViewModel : PropertyChangedBase
    {
        public ExceptionDialogViewModel(object additionalContent)
        {
            AdditionalContent = additionalContent;
        }

        public string DialogTitle { get; set; }

        public ImageSource Icon { get; set; }

        public ExceptionLevel ExceptionLevel { get; set; }

        public string Message { get; set; }

        public object AdditionalInfo { get; set; }

        public object AdditionalContent { get; set; }

        public string LogPath { get; set; }
    }
}

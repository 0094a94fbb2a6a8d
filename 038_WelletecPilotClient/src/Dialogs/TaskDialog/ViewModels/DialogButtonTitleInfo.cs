/*
 * Holds a title and subtitle for a dialog button, set once in the constructor and read-only from
 * outside.
 */
namespace Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels
{
    public class DialogButtonTitleInfo
    {
        public DialogButtonTitleInfo(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; private set; }
        public string Subtitle { get; private set; }
    }
}

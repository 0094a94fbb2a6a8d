/*
 * A title and subtitle pair for a task dialog button; both are set once by the constructor and are
 * read-only to callers.
 */
namespace Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels
{
    public class TaskButtonTitleInfo
    {
        public TaskButtonTitleInfo(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; private set; }
        public string Subtitle { get; private set; }
    }
}

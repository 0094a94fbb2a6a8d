using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    /// <summary>
    /// The dialog that asks for the reason of a new version of a document; the window's title
    /// names the action and the document.
    /// </summary>
    public class NewVersionReasonViewModel : ITitleProvider
    {
        public enum TitleType
        {
            Publish
        }

        public NewVersionReasonViewModel(string objectTitle, TitleType titleType)
        {
            Title = titleType == TitleType.Publish
                ? $"{Properties.Resources.PublishWithReasonCommandCaption}: {objectTitle}"
                : objectTitle;
        }

        public string Title { get; }

        /// <summary>
        /// The reason the user typed; null until the dialog sets it.
        /// </summary>
        public string Reason { get; set; }
    }
}

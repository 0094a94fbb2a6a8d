using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// The state a signature-reading plug-in reports for a signature in place of the built-in
    /// verdict: its icon, title and description, as passed to SetCustomState.
    /// </summary>
    public class SignatureCustomState
    {
        public SignatureCustomState(ImageSource icon, string title, string description)
        {
            Icon = icon;
            Title = title;
            Description = description;
        }

        public ImageSource Icon { get; }

        public string Title { get; }

        public string Description { get; }
    }
}

/*
 * Immutable record of an accessibility level's title, description and icon; ToString returns the
 * title so text-only views show it.
 */
using System.Windows.Media;

namespace Welletec.Pilot.Client.SharingSettings
{
    public class DisplayAccessibilityLevel
    {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public ImageSource Icon { get; private set; }

        public DisplayAccessibilityLevel(string title, string description, ImageSource icon)
        {
            Title = title;
            Description = description;
            Icon = icon;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}

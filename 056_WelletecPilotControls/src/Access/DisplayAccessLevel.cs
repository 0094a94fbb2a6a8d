namespace Welletec.Pilot.Controls.Access
{
    using System.Windows.Media;
    using Welletec.Pilot.DataClasses;

    /// <summary>
    /// An access level as the access pickers show it: title, description and icon (the icon may
    /// be null, as it is for None).
    /// </summary>
    public class DisplayAccessLevel
    {
        public DisplayAccessLevel(AccessLevel accessLevel, string title, string description, ImageSource icon)
        {
            AccessLevel = accessLevel;
            Title = title;
            Description = description;
            Icon = icon;
        }

        public AccessLevel AccessLevel { get; }

        public string Title { get; }

        public string Description { get; }

        public ImageSource Icon { get; }

        public override string ToString()
        {
            return GetType().Name + ':' + AccessLevel;
        }
    }
}

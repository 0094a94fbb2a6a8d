/*
 * Identifies who a setting belongs to by kind and numeric id, and carries the titles used to
 * display it.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public class SettingsItemOwner : PropertyChangedBase
    {
        public SettingsItemOwner(SettingsItemOwnerKind kind, int id, string orgUnitTitle, string personDisplayName = null)
        {
            Kind = kind;
            Id = id;
            OrgUnitTitle = orgUnitTitle;
            PersonDisplayName = personDisplayName;
            // Without a person name the display name is just the unit title; with one, e.g. person
            // X and unit Sales, it becomes "X (Sales)".
            OwnerDisplayName = string.IsNullOrEmpty(personDisplayName) ? OrgUnitTitle : PersonDisplayName + " (" + OrgUnitTitle + ")";
        }

        public SettingsItemOwnerKind Kind { get; private set; }

        public int Id { get; private set; }

        public string OrgUnitTitle { get; private set; }

        public string PersonDisplayName { get; private set; }

        public string OwnerDisplayName { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as SettingsItemOwner;
            // Titles and names take no part in equality; two owners match when Kind and Id match.
            return other != null && other.Kind == Kind && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Kind.GetHashCode() ^ Id.GetHashCode();
        }
    }
}

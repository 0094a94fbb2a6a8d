/*
 * The owner kind of a settings item: OrgUnit or Person.
 */
namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public enum SettingsItemOwnerKind
    {
        OrgUnit,
        Person
    }
}

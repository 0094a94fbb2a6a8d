/*
 * Lists two values for an org-unit attribute: CurrentUser and AttributeCopy.
 */
namespace Welletec.Pilot.AutomationScripts
{
    public enum OrgUnitAttributeValue
    {
        CurrentUser,
        AttributeCopy
    }
}

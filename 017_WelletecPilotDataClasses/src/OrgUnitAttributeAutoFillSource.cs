/*
 * Source for auto-filling an org-unit attribute; CurrentUserMainPosition is the zero default.
 */
namespace Welletec.Pilot.DataClasses
{
    public enum OrgUnitAttributeAutoFillSource
    {
        CurrentUserMainPosition,
        ParentObjectCreator,
        ParentObjectAttribute
    }
}

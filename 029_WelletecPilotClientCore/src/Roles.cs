/*
 * Maps roles to fixed integer codes; none is zero, so default(Roles) matches no member.
 */
namespace Welletec.Pilot.ClientCore
{
    public enum Roles
    {
        NotChanged = 1,
        Developed = 2,
        ComplianceVerified = 5,
        Checked = 3,
        Approved = 4,
        RoleTControl = 6,
        RoleCMetallurg = 7,
    }
}

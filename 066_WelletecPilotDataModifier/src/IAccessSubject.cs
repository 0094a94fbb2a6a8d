/*
 * Exposes deleted and admin flags and an IsMatch test against an int organisation unit id.
 */
namespace Welletec.Pilot.DataModifier
{
    public interface IAccessSubject
    {
        bool IsDeleted { get; }
        bool IsAdmin { get; }
        bool IsMatch(int orgUnitId);
    }
}

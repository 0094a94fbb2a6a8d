/*
 * Three read-only identity strings for an authenticated user: Login, Sid and UidDn.
 */
namespace Welletec.Pilot.DataClasses
{
    public interface IAuthUser
    {
        string Login { get; }

        string Sid { get; }

        string UidDn { get; }
    }
}

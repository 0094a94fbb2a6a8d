/*
 * Declares enums for the account kind, the edit outcome and file version filtering, plus a
 * long-backed capacity state.
 */
namespace Welletec.Pilot.MyAdmin
{
    public enum AccountType
    {
        AD,
        LDAP
    }

    public enum EditMode
    {
        Accepted,
        Canceled,
        InProgress,
    }

    public enum FileVersionOption
    {
        AllVersions,
        OnlyNonActual,
        OnlyActual
    }

    /// <summary>
    /// Only two negative members are named here; any other long value can still be cast to this
    /// type, but it has no name.
    /// </summary>
    public enum FACapacityState : long
    {
        Counting = -2,
        Error = -1,
    }
}

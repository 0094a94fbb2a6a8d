/*
 * Reasons an edit is limited; None is the zero default value.
 */
namespace Welletec.Pilot.Client.SharingSettings
{
    public enum EditLimitationReason
    {
        None,
        IsInherited,
        NoAccess,
        IsInRecycleBin,
        RejectedByServer
    }
}

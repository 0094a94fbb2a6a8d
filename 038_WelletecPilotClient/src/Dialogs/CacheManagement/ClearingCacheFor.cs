/*
 * Which cache a clearing run targets. None is the zero value and so the default.
 */
namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    public enum ClearingCacheFor
    {
        None,
        Pilot,
        Extensions
    }
}

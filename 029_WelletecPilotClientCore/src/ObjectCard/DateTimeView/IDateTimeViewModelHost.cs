/*
 * Declares a host contract carrying a string identifier and an Invalidate callback.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.DateTimeView
{
    public interface IDateTimeViewModelHost
    {
        string HostId { get; }
        void Invalidate();
    }
}

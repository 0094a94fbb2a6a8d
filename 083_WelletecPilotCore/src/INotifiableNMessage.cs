/*
 * Pairs a DMessage with a flag telling whether it is notifiable.
 */
namespace Welletec.Pilot.Core
{
    public interface INotifiableNMessage
    {
        DMessage Message { get; }
        bool IsNotifiable { get; }
    }
}

/*
 * Contract pairing a string identifier with a parameterless, result-less invalidation call.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.DateTimeView
{
    public interface IDateTimeInvalidator
    {
        string ValidatorId { get; }
        void Invalidate();
    }
}

/*
 * Contract for an object that has an identifier and whose date-time state can be invalidated on
 * request.
 */
namespace Welletec.Pilot.Client.Controls.DateTimeView
{
    public interface IDateTimeInvalidator
    {
        string ValidatorId { get; }

        void Invalidate();
    }
}

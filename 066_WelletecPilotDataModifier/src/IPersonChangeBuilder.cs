/*
 * Fluent builder for a person's inactive flag, comment, time zone, email and phone, where each
 * setter returns the builder for chaining.
 */
namespace Welletec.Pilot.DataModifier
{
    public interface IPersonChangeBuilder
    {
        IPersonChangeBuilder SetInactive(bool isInactive);

        IPersonChangeBuilder SetComment(string comment);

        IPersonChangeBuilder SetTimeZone(string timezone);

        IPersonChangeBuilder SetEmail(string email);

        IPersonChangeBuilder SetPhone(string phone);
    }
}

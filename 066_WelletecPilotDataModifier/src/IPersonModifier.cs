/*
 * Exposes person and position change builders alongside a parameterless Apply step.
 */
namespace Welletec.Pilot.DataModifier
{
    public interface IPersonModifier
    {
        IPersonChangeBuilder ChangePerson();

        IPositionChangeBuilder ChangePosition();

        void Apply();
    }
}

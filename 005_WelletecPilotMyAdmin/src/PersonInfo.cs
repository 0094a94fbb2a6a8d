using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A person of the opened database as the people lists hold it (IPersonViewOwner,
    /// AssignButtonTooltipConverter).
    /// </summary>
    public class PersonInfo
    {
        public PersonInfo(INPerson person)
        {
            Person = person;
        }

        public INPerson Person { get; }
    }
}

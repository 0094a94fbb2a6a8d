using System;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// A participant field of the task details (initiator, executor): the name shown, the position,
    /// the date beside it (assignment or deadline; none when it differs between tasks) and the role.
    /// </summary>
    public class PersonEditItem
    {
        public PersonEditItem(string value, int position, DateTime? date, string role)
        {
            Value = value;
            Position = position;
            Date = date;
            Role = role;
        }

        public string Value { get; }

        public int Position { get; }

        public DateTime? Date { get; }

        public string Role { get; }

        public override string ToString()
        {
            return Value;
        }
    }
}

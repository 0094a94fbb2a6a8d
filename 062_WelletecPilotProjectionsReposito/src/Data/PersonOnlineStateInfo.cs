/*
 * Immutable pairing of a person id with an online flag; the constructor sets both once and nothing
 * changes them afterwards.
 */
namespace Welletec.Pilot.ProjectionsRepository.Data
{
    public class PersonOnlineStateInfo
    {
        public int PersonId { get; }
        public bool IsOnline { get; }

        public PersonOnlineStateInfo(int personId, bool isOnline)
        {
            PersonId = personId;
            IsOnline = isOnline;
        }
    }
}

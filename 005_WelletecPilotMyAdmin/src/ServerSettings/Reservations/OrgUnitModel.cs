namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A department or position picked for a reservation.
    /// </summary>
    public class OrgUnitModel
    {
        public OrgUnitModel(int id, string title, bool isPosition)
        {
            Id = id;
            Title = title;
            IsPosition = isPosition;
        }

        public int Id { get; }

        public string Title { get; }

        public bool IsPosition { get; }
    }
}

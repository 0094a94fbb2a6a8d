/*
 * Copies a person's account, naming and status fields, and rebuilds their positions as PlgPosition
 * objects in a new list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgPerson : IPerson
    {
        public PlgPerson(IPerson person)
        {
            if (person == null)
                return;

            Id = person.Id;
            Login = person.Login;
            DisplayName = person.DisplayName;
            Positions = new ReadOnlyCollection<IPosition>(person.Positions.Select(p => new PlgPosition(p)).ToList<IPosition>());
            // MainPosition is wrapped on its own, so it is a separate object even when the
            // source's main position also appears in Positions. A null main position gives Order 0
            // and Position 0.
            MainPosition = new PlgPosition(person.MainPosition);
            Comment = person.Comment;
            Sid = person.Sid;
            IsDeleted = person.IsDeleted;
            IsAdmin = person.IsAdmin;
            ActualName = person.ActualName;
            FullName = person.FullName;
            ServiceInfo = person.ServiceInfo;
            // AllOrgUnits is assigned directly and stays the source's collection reference.
            AllOrgUnits = person.AllOrgUnits;
        }

        public int Id { get; }
        public string Login { get; }
        public string DisplayName { get; }
        public ReadOnlyCollection<IPosition> Positions { get; }
        public IPosition MainPosition { get; }
        public string Comment { get; }
        public string Sid { get; }
        public bool IsDeleted { get; }
        public bool IsAdmin { get; }
        public string ActualName { get; }
        public string FullName { get; }
        public string ServiceInfo { get; }
        public ReadOnlyCollection<int> AllOrgUnits { get; }
    }
}

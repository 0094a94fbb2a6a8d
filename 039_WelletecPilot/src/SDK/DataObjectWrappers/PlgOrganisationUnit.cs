/*
 * Copies one organisation unit: its id, title, deleted, position and chief flags, and its child
 * unit ids.
 */
using System;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgOrganisationUnit : IOrganisationUnit
    {
        public PlgOrganisationUnit(IOrganisationUnit organisationUnit)
        {
            // Null input leaves Id at 0, Title null and all flags false.
            if (organisationUnit == null)
                return;

            Id = organisationUnit.Id;
            Title = organisationUnit.Title;
            IsDeleted = organisationUnit.IsDeleted;
            // Wraps the source's child id list instead of copying it, so the ids are read-only
            // here but still follow changes made to that list.
            Children = new ReadOnlyCollection<int>(organisationUnit.Children);
            IsPosition = organisationUnit.IsPosition;
            IsChief = organisationUnit.IsChief;
        }

        public int Id { get; }
        public string Title { get; }
        public bool IsDeleted { get; }
        public ReadOnlyCollection<int> Children { get; }
        public bool IsPosition { get; }
        public bool IsChief { get; }
    }
}

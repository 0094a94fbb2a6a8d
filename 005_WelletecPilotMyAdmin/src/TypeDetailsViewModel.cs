using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The details of a type of an opened database, as TypeDetailsView shows them: the type, its
    /// attributes in their display order and the undeleted types its objects may hold.
    /// </summary>
    internal class TypeDetailsViewModel : PropertyChangedBase
    {
        public TypeDetailsViewModel(MType type, IDatabaseContext databaseContext)
        {
            Type = type;
            Attributes = type.Attributes.Select(x => new AttributeToDisplay(x, databaseContext)).OrderBy(x => x).ToList();
            var types = databaseContext.GetMetadata().Types;
            ChildTypes = type.Children
                .Select(id => types.FirstOrDefault(x => x.Id == id))
                .Where(x => x != null && !x.IsDeleted)
                .ToList();
        }

        public MType Type { get; }

        public List<AttributeToDisplay> Attributes { get; }

        public List<MType> ChildTypes { get; }
    }
}

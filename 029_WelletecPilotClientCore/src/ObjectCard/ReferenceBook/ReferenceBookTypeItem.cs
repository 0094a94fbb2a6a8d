/*
 * Display item for one type in the reference-book combo box. It copies the type's title and id at
 * construction, rejects a null type, starts with an empty Categories list, and returns the title
 * from ToString.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookTypeItem : PropertyChangedBase
    {
        public ReferenceBookTypeItem(INType type)
        {
            if (type == null)
            {
                throw new System.ArgumentNullException(nameof(type));
            }

            Title = type.Title;
            Id = type.Id;
            Categories = new List<string>();
        }

        public int Id { get; private set; }

        public string Title { get; private set; }

        public List<string> Categories { get; private set; }

        public override string ToString()
        {
            return Title;
        }
    }
}

/*
 * Display row for an organisation position, fixed at construction. Title is the shown and selected
 * text, and Categories is a copied path of parent unit titles used for grouping; both arguments
 * must be non-null.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookOrgUnitItem : PropertyChangedBase
    {
        public string Title { get; private set; }

        public List<string> Categories { get; private set; }

        public ReferenceBookOrgUnitItem(string title, IEnumerable<string> categories)
        {
            if (categories == null)
                throw new ArgumentNullException(nameof(categories));

            Title = title ?? throw new ArgumentNullException(nameof(title));

            Categories = new List<string>(categories);
        }

        public override string ToString()
        {
            return Title;
        }
    }
}

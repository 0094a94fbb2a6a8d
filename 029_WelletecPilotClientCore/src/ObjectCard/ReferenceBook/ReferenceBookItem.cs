/*
 * Row wrapper around a reference-book object: display text and ancestor category path are fixed at
 * construction. Title, Type, Created and Author are read from the object so that
 * ReferenceBookItemComparer can sort on them by name through reflection.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookItem : PropertyChangedBase
    {
        public ReferenceBookItem(IObject obj, string titleToDisplayInComboBox, IEnumerable<string> categories)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            if (titleToDisplayInComboBox == null)
                throw new ArgumentNullException(nameof(titleToDisplayInComboBox));
            if (categories == null)
                throw new ArgumentNullException(nameof(categories));

            Object = obj;
            TitleToDisplayInComboBox = titleToDisplayInComboBox;
            // Copied, so later changes to the caller's path list do not regroup this row.
            Categories = new List<string>(categories);
        }

        public IObject Object { get; }

        public string Title => Object.Title;

        public string TitleToDisplayInComboBox { get; }

        public INType Type => Object.Type;

        public DateTime Created => Object?.Created ?? DateTime.MinValue;

        public string Author => Object?.Creator.DisplayName;

        public List<string> Categories { get; }

        public override string ToString()
        {
            return TitleToDisplayInComboBox;
        }

        /// <summary>
        /// The hash follows the object id; ReferenceBookItemComparer uses it as its final
        /// tie-breaker.
        /// </summary>
        public override int GetHashCode()
        {
            return Object?.Id.GetHashCode() ?? 0;
        }
    }
}

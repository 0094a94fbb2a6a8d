/*
 * Wraps a private clone of an MAttribute and exposes its members read-only.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only description of one type attribute; Clone gives an editable MAttribute.
    /// </summary>
    public class NAttribute : INAttribute
    {
        private readonly MAttribute _attribute;

        public NAttribute(MAttribute source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // Cloning here means that later edits to the caller's MAttribute do not show through
            // this instance.
            _attribute = source.Clone();
        }

        public string Name => _attribute.Name;
        public string Title => _attribute.Title;
        public bool Obligatory => _attribute.Obligatory;
        public int DisplaySortOrder => _attribute.DisplaySortOrder;
        public bool ShowInTree => _attribute.ShowInTree;
        public bool IsService => _attribute.IsService;
        public string Configuration => _attribute.Configuration;
        public MAttrType Type => _attribute.Type;
        public int DisplayHeight => _attribute.DisplayHeight;
        public bool JoinWithPrevious => _attribute.JoinWithPrevious;
        public AttributeUniquenessType UniquenessType => _attribute.UniquenessType;
        /// <summary>
        /// This returns the held copy's array itself rather than a copy.
        /// </summary>
        public string[] EditableForPositionsSource => _attribute.EditableForPositionsSource;
        public string GroupTitle => _attribute.GroupTitle;
        public bool IgnoreIndex => _attribute.IgnoreIndex;

        /// <summary>
        /// Each call gives a new, independent MAttribute.
        /// </summary>
        public MAttribute Clone()
        {
            return _attribute.Clone();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

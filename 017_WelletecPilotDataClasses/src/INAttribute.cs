/*
 * Read-only description of a type attribute: names, display order and layout, value kind,
 * configuration text, uniqueness rule, editing positions and index flag. Clone yields an
 * MAttribute, so a holder of the interface gets a copy as that class.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INAttribute : IClonableTo<MAttribute>
    {
        string Name { get; }

        string Title { get; }

        bool Obligatory { get; }

        int DisplaySortOrder { get; }

        bool ShowInTree { get; }

        bool IsService { get; }

        string Configuration { get; }

        MAttrType Type { get; }

        int DisplayHeight { get; }

        bool JoinWithPrevious { get; }

        AttributeUniquenessType UniquenessType { get; }

        string[] EditableForPositionsSource { get; }

        string GroupTitle { get; }

        bool IgnoreIndex { get; }
    }
}

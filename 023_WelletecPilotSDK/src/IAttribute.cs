/*
 * Read-only description of a type attribute: naming, display layout and grouping, data type,
 * uniqueness rules, editable positions and two configuration strings.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface IAttribute
    {
        string Name { get; }
        string Title { get; }
        bool IsObligatory { get; }
        int DisplaySortOrder { get; }
        bool ShowInObjectsExplorer { get; }
        bool IsService { get; }
        bool JoinWithPrevious { get; }
        bool InGroup { get; }
        /// <summary>
        /// Kept here as raw text; the IAttributeFormatParser methods take configuration strings
        /// like this one to parse.
        /// </summary>
        string Configuration { get; }
        string Configuration2 { get; }
        int DisplayHeight { get; }
        AttributeType Type { get; }
        bool IsUnique { get; }
        AttributeUniquenessType UniquenessType { get; }
        string[] EditableForPositionsSource { get; }
        bool Obligatory { get; }
        string GroupTitle { get; }
    }
}

/*
 * Describes how a reference book is sourced, shown and edited, through get-only values. The source
 * is a Guid, while element types and values are string sequences. StringFormat is a format string,
 * and AllowMultiSelect allows several entries to be picked.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK
{
    public interface IReferenceBookConfiguration
    {
        Guid Source { get; }
        IEnumerable<string> ElementsTypes { get; }
        bool IsEditable { get; }
        bool CreateLink { get; }
        string StringFormat { get; }
        RefBookEditorType EditorType { get; }
        RefBookKind Kind { get; }
        IEnumerable<string> Values { get; }
        bool AllowMultiSelect { get; }
    }
}

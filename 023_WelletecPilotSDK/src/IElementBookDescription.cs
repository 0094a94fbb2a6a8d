/*
 * Element book settings: a source Guid and allowed element type names, selection, display, popup
 * and link flags, a string format and an AutoFill switch.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IElementBookDescription
    {
        Guid Source { get; }
        List<string> ElementsTypes { get; }
        bool AllowMultiSelect { get; }
        string StringFormat { get; }
        bool ShowInListView { get; }
        bool EnablePopupCommands { get; }
        bool CreateLink { get; }
        bool AutoFill { get; }
    }
}

/*
 * Contract for a settings entry, identified by Key, that holds a list of GUIDs: read them, append
 * or remove ids, check whether removal is allowed, and register a listener.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures
{
    public interface IGuidListSettings
    {
        string Key { get; }
        IEnumerable<Guid> GetIds();
        void AppendWith(IEnumerable<Guid> ids);
        void Remove(IEnumerable<Guid> ids);
        bool CanRemove(IEnumerable<Guid> ids);
        void Subscribe(ISettingsListener target);
    }
}

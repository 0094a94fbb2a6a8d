/*
 * A keyed setting that holds a list of Guids and is changed by appending or removing batches.
 * CanRemove lets a caller check a removal first, and listeners subscribe through
 * ISettingsListener.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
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

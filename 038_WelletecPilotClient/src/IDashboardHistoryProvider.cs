using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The ids of the objects (or tasks) last opened, newest first, shown on the new tab dashboard.
    /// </summary>
    public interface IDashboardHistoryProvider
    {
        /// <summary>
        /// Raised when the history changes; the ids are read again through GetObjectsIds.
        /// </summary>
        event EventHandler ObjectsIdsChanged;

        IEnumerable<Guid> GetObjectsIds();
    }
}

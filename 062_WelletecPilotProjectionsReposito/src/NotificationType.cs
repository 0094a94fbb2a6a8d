using System;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// The values are implicit: None=0, Object=1, SyncState=2. A further implicit member would get
    /// 3, which equals Object|SyncState, so give it 4 explicitly.
    /// </summary>
    [Flags]
    public enum NotificationType
    {
        None,
        Object,
        SyncState,
        // Named by the desktop client (038).
        Touched,
        // Named by 038's filtered node: the snapshot a subscription starts with.
        Initial
    }
}

/*
 * Flags enum of print job states; each non-None member has its own bit, so Processing|Paused gives
 * 2+16=18.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    [Flags]
    public enum PrintJobStatus
    {
        None = 0,
        New = 1,
        Processing = 1 << 1,
        Completed = 1 << 2,
        Error = 1 << 3,
        Paused = 1 << 4
    }
}

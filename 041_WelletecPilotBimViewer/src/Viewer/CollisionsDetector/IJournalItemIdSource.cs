/*
 * Anything that exposes a journal item identifier as a Guid.
 */
using System;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalItemIdSource
    {
        Guid Id { get; }
    }
}

using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK.CollisionJournal
{
    /// <summary>
    /// A clash-check journal for add-ins: loaded once its object is known, then its collisions on
    /// request.
    /// </summary>
    public interface ICollisionJournal
    {
        bool IsLoaded { get; }

        Guid JournalId { get; }

        event EventHandler Loaded;

        IReadOnlyCollection<ICollision> LoadCollisions();
    }
}

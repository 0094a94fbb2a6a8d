using System;

namespace Welletec.Pilot.Bim.SDK.CollisionJournal
{
    /// <summary>
    /// Gives a clash-check journal by the journal's id.
    /// </summary>
    public interface ICollisionJournalProvider
    {
        ICollisionJournal GetJournal(Guid journalId);
    }
}

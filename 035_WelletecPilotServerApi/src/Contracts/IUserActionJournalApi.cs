using System;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The user action journal service of a session. It has no calls of its own yet; it is released
    /// with the session.
    /// </summary>
    public interface IUserActionJournalApi : IAsyncDisposable
    {
    }
}

using Welletec.Pilot.Core.Search;
using Welletec.Pilot.RedisConnector;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
  public interface IServerSearchIndexUpdater : ISearchIndexUpdater, IRedisCallbackListener
  {
    /// <summary>
    /// Sets off a full reindex of objects.
    /// </summary>
    void ReindexObjects();
    /// <summary>
    /// Indexes up to and including the given changeset.
    /// </summary>
    Task UpdateUpToChangesetAsync(long changesetId);

    /// <summary>
    /// Indexes messages up to and including the given message sequence.
    /// </summary>
    Task UpdateMessagesUpToSequenceAsync(long newSequence);
  }
}

using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// A changeset read from the changesets stream together with its stream entry id.
    /// </summary>
    internal class RedisChangesetMessage
    {
        public string Id { get; }

        public RedisChangesetData Data { get; }

        public RedisChangesetMessage(string id, RedisChangesetData data)
        {
            Id = id;
            Data = data;
        }
    }
}

/*
 * Sends changes raised by rules out through Redis: each change notification is published as a
 * RedisDto that pairs the rule's Guid with the changeset data.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server.Rules
{
    class RedisChangeRuleProcessor : ChangeRuleProcessor
    {
        /// <summary>
        /// Fetched once in the constructor from the database's Redis connection and reused for
        /// every notification.
        /// </summary>
        private readonly IRedisPubSub<RedisDto<DChangesetData>> _changesetChannel;

        public RedisChangeRuleProcessor(IDatabase database, IRulesCollection rulesCollection)
            : base(database, rulesCollection)
        {
            _changesetChannel = database.RedisConnection.GetCustomPubSub<RedisDto<DChangesetData>>();
        }

        protected override void NotifyChange(Guid rule, DChangesetData changesetData)
        {
            _changesetChannel.Publish(new RedisDto<DChangesetData>(rule, changesetData));
        }
    }
}

using System;
using System.Collections.Concurrent;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Remembers the secrecy of each object seen and tells whether it changed since the last time.
    /// </summary>
    public class TopSecretPropertyChangeHandler
    {
        private readonly ConcurrentDictionary<Guid, SecretInfo> _secretInfos = new ConcurrentDictionary<Guid, SecretInfo>();

        /// <summary>
        /// True when the object's secret info differs from the one recorded before; an object seen
        /// for the first time counts as changed only when it is secret.
        /// </summary>
        public bool IsCalcSecretInfoUpdated(INObject obj)
        {
            var current = obj.SecretInfo;
            var previous = _secretInfos.TryGetValue(obj.Id, out var known) ? known : SecretInfo.Public;
            _secretInfos[obj.Id] = current;
            return previous != current;
        }
    }
}

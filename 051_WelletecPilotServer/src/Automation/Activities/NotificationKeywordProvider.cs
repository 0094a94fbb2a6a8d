/*
 * Supplies keyword values to the message formatter by resolving each keyword as a path against the
 * resolver context through the modifier backend. The single-value call awaits the multi-value call
 * and takes its first result.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Automation.Activities
{
    internal class NotificationKeywordProvider : IAsyncNumeratorKeywordProvider<ResolverContext>
    {
        private readonly IModifierBackend _backend;

        public NotificationKeywordProvider(IModifierBackend backend)
        {
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        }

        public async Task<object> GetValueAsync(ResolverContext resolverContext, string keyword, string format, int depth = 0)
        {
            var values = await GetValuesAsync(resolverContext, keyword, format, depth);
            // FirstOrDefault yields null when the path resolves to no values, so a missing keyword
            // becomes null rather than an exception.
            return values.FirstOrDefault();
        }

        public Task<IEnumerable<object>> GetValuesAsync(ResolverContext resolverContext, string keyword, string format, int depth = 0)
        {
            return PathResolver.ResolveAsync<object>(keyword, resolverContext, _backend);
        }
    }
}

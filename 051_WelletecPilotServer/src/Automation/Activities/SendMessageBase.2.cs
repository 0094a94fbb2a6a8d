using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;
using MimeKit;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public abstract class SendMessageBase : AutomationActivity
    {
        /// <summary>
        /// Rebuilt from Templates on every access.
        /// </summary>
        public Dictionary<string, IArgumentTemplate> ArgumentTemplates => Templates.ToDictionary(x => x.Key, v => (IArgumentTemplate)v.Value);

        private readonly ILog _logger;
        private ConcurrentDictionary<Guid, Tuple<MimeMessage, Func<string, Task<string>>>> _preparedMessages =
            new ConcurrentDictionary<Guid, Tuple<MimeMessage, Func<string, Task<string>>>>();

        protected SendMessageBase(ILog logger)
        {
            _logger = logger;
        }

        protected abstract Task SendMessageAsync(ResolverContext resolverContext, INObject obj, IAutomationServiceProvider automationServiceProvider, IModifierBackend backend, Func<string, IModifierBackend, Task<string>> formatter);

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);
            foreach (var obj in objectsToExecute)
            {
                // Matches on the new state's id; when no change is found, the change is built with
                // a null old state.
                var change = context.Changes.FirstOrDefault(x => x.New.Id == obj.Id);
                var fixedChange = DChange.NChange(change?.Old, obj);
                var resolverContext = new ResolverContext(fixedChange, context.InitiatingPerson, context.ChangesetIdentity);
                // Per-object try/catch: a failure while preparing one object's message is logged
                // and the loop moves on to the next object.
                try
                {
                    // The lambda captures this object's resolver context and leaves the backend
                    // open, so the subclass decides which backend formats the text.
                    await SendMessageAsync(resolverContext, obj, automationServiceProvider, backend, (format, modifiedBackend) =>
                        ProcessMessageAsync(resolverContext, format, modifiedBackend));
                }
                catch (Exception e)
                {
                    _logger.Error("Sending message task failed.", e);
                }
            }
        }

        private Task<string> ProcessMessageAsync(ResolverContext resolverContext, string format, IModifierBackend backend)
        {
            // A new formatter is built on each call; the factory lets it resolve keywords on other
            // objects under the same person and changeset.
            var contextFactory = new ResolverContextFactory(resolverContext.InitiatingPerson, resolverContext.ChangesetIdentity);
            var formatter = new AsyncNumeratorMultiValueFormatter<ResolverContext>(new NotificationKeywordProvider(backend),
                ArgumentTemplates, contextFactory);
            return formatter.FormatAsync(resolverContext, format, true);
        }
    }

    public class ResolverContextFactory : IContextFactory<ResolverContext>
    {
        private readonly INPerson _person;
        private readonly Guid _changesetIdentity;

        public ResolverContextFactory(INPerson person, Guid changesetIdentity)
        {
            _person = person;
            _changesetIdentity = changesetIdentity;
        }

        public ResolverContext GetContext(INObject obj)
        {
            // Contexts for other objects carry no old state.
            return new ResolverContext(DChange.NChange(null, obj), _person, _changesetIdentity);
        }
    }

    class NotificationKeywordProvider : IAsyncNumeratorKeywordProvider<ResolverContext>
    {
        private readonly IModifierBackend _backend;

        public NotificationKeywordProvider(IModifierBackend backend)
        {
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        }

        public async Task<object> GetValueAsync(ResolverContext resolverContext, string keyword, string format, int depth = 0)
        {
            // The first resolved value, or null when the keyword resolves to nothing.
            return (await GetValuesAsync(resolverContext, keyword, format, depth)).FirstOrDefault();
        }

        public Task<IEnumerable<object>> GetValuesAsync(ResolverContext resolverContext, string keyword, string format, int depth = 0)
        {
            // Only the keyword and the context reach PathResolver; format and depth are not passed
            // on.
            return PathResolver.ResolveAsync<object>(keyword, resolverContext, _backend);
        }
    }
}

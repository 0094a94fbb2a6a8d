/*
 * Base for activities that prepare a message per object during a changeset. RunAsync asks the
 * event context which objects to act on and builds a resolver context from each object's old and
 * new state. It then calls the derived SendMessageAsync with a formatter bound to that context.
 * Derived classes call the formatter later, usually after commit, with whichever backend they then
 * hold.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;
using System.Linq;
using Welletec.Pilot.Common;
using MimeKit;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public abstract class SendMessageBase : AutomationActivity
    {
        private readonly ILog _logger;

        /// <summary>
        /// Rebuilt from Templates on every access, so each formatting call sees the current
        /// templates.
        /// </summary>
        public Dictionary<string, IArgumentTemplate> ArgumentTemplates =>
            Templates.ToDictionary(x => x.Key, v => (IArgumentTemplate)v.Value);

        protected SendMessageBase(ILog logger)
        {
            _logger = logger;
        }

        public override async Task RunAsync(IModifierBase modifier,
                                      IModifierBackend backend,
                                      IAutomationEventContext context,
                                      IAutomationServiceProvider automationServiceProvider,
                                      TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);
            foreach (var obj in objectsToExecute)
            {
                // When the changeset has no entry for this object, old is null and the change is
                // built from the new state alone.
                var old = context.Changes.FirstOrDefault(x => x.New.Id == obj.Id)?.Old;
                var change = DChange.NChange(old, obj);
                var resolverContext = new ResolverContext(change, context.InitiatingPerson, context.ChangesetIdentity);

                // A failure for one object is logged and the loop continues with the rest.
                try
                {
                    // The formatter lambda captures this object's resolver context, so formatting
                    // deferred to post-commit still resolves keywords for the right object.
                    await SendMessageAsync(
                            resolverContext, 
                            obj, 
                            automationServiceProvider, 
                            backend, 
                            (format, modifiedBackend) => ProcessMessageAsync(resolverContext, format, modifiedBackend));
                }
                catch (Exception ex)
                {
                    _logger.Error("Sending message task failed.", ex);
                }
            }
        }

        protected abstract Task SendMessageAsync(
            ResolverContext resolverContext,
            INObject obj,
            IAutomationServiceProvider automationServiceProvider,
            IModifierBackend backend,
            Func<string, IModifierBackend,  Task<string>> formatter);

        /// <summary>
        /// Builds a new factory, keyword provider and formatter on each call so that keywords
        /// resolve through the backend passed at format time rather than the one active during
        /// RunAsync.
        /// </summary>
        private Task<string> ProcessMessageAsync(
            ResolverContext resolverContext,
            string format,
            IModifierBackend backend)
        {
            var contextFactory = new ResolverContextFactory(resolverContext.InitiatingPerson, resolverContext.ChangesetIdentity);
            var keywordProvider = new NotificationKeywordProvider(backend);
            var formatter = new AsyncNumeratorMultiValueFormatter<ResolverContext>(keywordProvider, this.ArgumentTemplates, contextFactory);
            return formatter.FormatAsync(resolverContext, format);
        }

        private ConcurrentDictionary<Guid, Tuple<MimeMessage, Func<string, Task<string>>>> _preparedMessages =
            new ConcurrentDictionary<Guid, Tuple<MimeMessage, Func<string, Task<string>>>>();
    }
}

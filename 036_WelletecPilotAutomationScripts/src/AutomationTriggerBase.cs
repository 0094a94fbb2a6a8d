/*
 * Holds the state every automation trigger shares: the trigger name, the event context and whether
 * the event is a creation. It also provides the source-type check that subclasses run before or
 * after their own conditions. CheckCompliance returns true only when the definition accepts the
 * event. Failed conditions are logged through the given logger as expected-versus-actual messages.
 */
using System;
using System.Linq;
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationTriggerBase
    {
        public AutomationTriggerBase(string triggerName, IAutomationEventContext context, bool isCreation)
        {
            TriggerName = triggerName;
            Context = context;
            IsCreation = isCreation;
        }

        public string TriggerName { get; }
        public IAutomationEventContext Context { get; }
        public bool IsCreation { get; }

        /// <summary>
        /// An empty SourceTypes list accepts any source. Otherwise the source's TypeId is looked up
        /// in metadata. An unknown type is rejected. A known type passes only if its name matches a
        /// listed type, ignoring case: "Document" matches "document".
        /// </summary>
        public virtual bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            var sourceTypes = definition.SourceTypes;
            if (sourceTypes.Any())
            {
                var sourceType = metadata.GetType(Context.Source.TypeId);
                if (sourceType == null)
                {
                    logger.Info(() => AutomationLoggerMessages.NotMetCondition(AutomationParams.SourceTypes, AutomationLoggerConstants.NotNull, AutomationLoggerConstants.Null));
                    return false;
                }

                if (!sourceTypes.Any(s => s.Equals(sourceType.Name,StringComparison.OrdinalIgnoreCase)))
                {
                    logger.Info(() => AutomationLoggerMessages.NotMetCondition(AutomationParams.SourceTypes, sourceType.Name, sourceTypes));
                    return false;
                }
            }

            return true;
        }
    }
}

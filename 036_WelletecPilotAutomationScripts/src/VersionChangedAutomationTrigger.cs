/*
 * Trigger for a change to a file version. It filters on change kind, whether the file body
 * changed, whether the version was actualized, and the file extension. It runs the base
 * source-type check last, so the cheaper local checks reject first, and only the source-type
 * failure is logged.
 */
using System.Linq;
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class VersionChangedAutomationTrigger : AutomationTriggerBase
    {
        public bool FileBodyChanged { get; }
        public string FileExtension { get; }
        public bool IsVersionActualized { get; }

        public VersionChangedAutomationTrigger(string triggerName, IAutomationEventContext context, bool isCreation, bool fileBodyChanged, string fileExt, bool isVersionActualized)
            : base(triggerName, context, isCreation)
        {
            FileBodyChanged = fileBodyChanged;
            FileExtension = fileExt;
            IsVersionActualized = isVersionActualized;
        }

        public override bool CheckCompliance(IAutomationDefinition definition, CachedMetadata metadata, IAutomationLogger logger)
        {
            // An unset ItemChangeKind accepts both creation and modification.
            var changeKind = definition.ItemChangeKind ?? (ItemChangeKind.Modify | ItemChangeKind.Create);

            var triggerCreation = changeKind.HasFlag(ItemChangeKind.Create) && IsCreation;
            var triggerModify = changeKind.HasFlag(ItemChangeKind.Modify) && !IsCreation;
            if (!triggerCreation && !triggerModify)
                return false;

            // A null FileBodyChangeOnly or IsVersionActualized in the definition skips that check.
            // A set value must equal the event's flag exactly.
            if (definition.FileBodyChangeOnly != null && definition.FileBodyChangeOnly != FileBodyChanged)
                return false;

            if (definition.IsVersionActualized != null && definition.IsVersionActualized != IsVersionActualized)
                return false;

            // An empty FileExtensions list accepts any file. Otherwise the extension must equal
            // one entry exactly, with a case-sensitive string comparison: a definition listing
            // "pdf" rejects "PDF".
            if (definition.FileExtensions.Any() && definition.FileExtensions.All(fe => fe != FileExtension))
                return false;

            return base.CheckCompliance(definition, metadata, logger);
        }
    }
}

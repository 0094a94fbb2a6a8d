/*
 * Base class for automation activities. Their common settings are not stored but computed from
 * Params on every read, through GetValue or GetCollectionOf. Because of that, reading a missing
 * setting also writes an entry into Errors. RunAsync throws NotImplementedException unless a
 * derived class overrides it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK.Automation
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets instances cross application domain boundaries as
    /// proxies instead of being copied.
    /// </summary>
    public abstract class AutomationActivity : MarshalByRefObject, IAutomationActivity
    {
        public virtual string Name { get; }
        public virtual Dictionary<string, object> Params { get; } = new Dictionary<string, object>();
        public virtual Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        public virtual List<string> SourceTypes
        {
            get { return this.GetCollectionOf<string>(AutomationDefaults.SourceTypes); }
        }

        public virtual TargetType? Target
        {
            get { return this.GetValue<TargetType?>(AutomationDefaults.Target); }
        }

        public virtual ObjectRelationType? RelationType
        {
            get { return this.GetValue<ObjectRelationType?>(AutomationDefaults.RelationType); }
        }

        public virtual RelationFilterByChangeKind? RelationFilterByChangeKind
        {
            get { return this.GetValue<RelationFilterByChangeKind?>(AutomationDefaults.RelationFilterByChangeKind); }
        }

        public virtual Task RunAsync(IObjectModifier modifier, IAutomationBackend backend, IAutomationEventContext context,
            TriggerType triggerType)
        {
            throw new NotImplementedException();
        }
    }
}

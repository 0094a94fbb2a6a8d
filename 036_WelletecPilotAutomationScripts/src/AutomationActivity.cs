using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AutomationActivity : IAutomationActivity
    {
        protected AutomationActivity()
        {
            // Params is never null, so the cached lookups below can read it without a null check.
            Params = new Dictionary<string, object>();
        }

        /// <summary>
        /// Name of activity
        /// </summary>
        [JsonProperty("activity", Order = 1)]
        public string Name { get; set; }
        /// <summary>
        /// Activity params
        /// </summary>
        [JsonProperty("params", Order = 2)]
        [JsonConverter(typeof(DictionaryConverter))]
        public Dictionary<string, object> Params { get; private set; }
        /// <summary>
        /// Argument templates, which can be inserted into params, starting with '$' with curly braces and use argName.property to get properties
        /// </summary>
        [JsonProperty("templates", Order = 3)]
        [JsonConverter(typeof(DictionaryConverter<ArgumentTemplate>))]
        public Dictionary<string, ArgumentTemplate> Templates { get; private set; } = new Dictionary<string, ArgumentTemplate>();
        /// <summary>
        /// Dictionary containing parameter errors
        /// </summary>
        public Dictionary<string, string> Errors { get; private set; } = new Dictionary<string, string>();

        #region Cached params

        /// <summary>
        /// Each cache is filled on first read and never refreshed, so later edits to Params are not
        /// seen by these properties.
        /// </summary>
        private List<string> _sourceTypes = null;
        private TargetType? _target = null;
        private RelationType? _relationType = null;
        private RelationFilterByChangeKind? _relationFilterByChangeKind = null;

        /// <summary>
        /// Source types of <see cref="INObject"/> which should trigger activity
        /// </summary>
        public List<string> SourceTypes => _sourceTypes ?? (_sourceTypes = this.GetCollectionOf<string>(AutomationParams.SourceTypes));
        /// <summary>
        /// Processed setting
        /// </summary>
        public TargetType? Target => _target ?? (_target = this.GetValue<TargetType>(AutomationParams.Target)).Value;
        /// <summary>
        /// Type of relation to the source object
        /// Available only if <see cref="Target"/> equals to RELATION
        /// <br/>
        /// Default value is SUBORDINATES
        /// </summary>
        public RelationType? RelationType => _relationType ?? (_relationType = this.GetValue<RelationType>(AutomationParams.RelationType)).Value;
        /// <summary>
        /// Object change kind in source Relation object required to trigger the activity.
        /// Available only if <see cref="RelationType"/> is set to subordinates.
        /// If not specified (default), activity be triggered by all changes
        /// </summary>
        public RelationFilterByChangeKind? RelationFilterByChangeKind => _relationFilterByChangeKind 
            ?? (_relationFilterByChangeKind = Params.ContainsKey(AutomationParams.RelationFilterByChangeKind)
                ? this.GetValue<RelationFilterByChangeKind?>(AutomationParams.RelationFilterByChangeKind)
                : null);

        #endregion

        /// <summary>
        /// Activity body
        /// </summary>
        public abstract Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType);
    }
}

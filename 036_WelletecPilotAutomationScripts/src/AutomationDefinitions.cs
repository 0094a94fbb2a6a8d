/*
 * Holds one automation rule read from JSON: a trigger name under "when", a parameter dictionary
 * under "params" and a list of activities under "then". Typed trigger filters such as source
 * types, states, org unit kinds and file extensions are not stored on their own. They are read
 * from Params through AutomationEntityHelpers on first access and kept in private fields. Params
 * must therefore be filled, normally by deserialization, before any filter property is read. A
 * second class supplies an activity whose run does nothing.
 */
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Core;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;
using OrgUnitKind = Welletec.Pilot.DataClasses.OrgUnitKind;

namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Only members marked with JsonProperty take part in serialization, so Errors and ScriptName
    /// are never written to or read from the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AutomationDefinition : IAutomationDefinition, IAutomationEntity
    {
        /// <summary>
        /// Caches for the filter properties below. Null means not yet read, and a helper result
        /// that is null leaves the field null, so the next read looks in Params again.
        /// </summary>
        private TriggerType? _triggerType;
        private List<string> _sourceTypes;
        private List<string> _attributeNames;
        private List<string> _statesFrom;
        private List<string> _statesTo;
        private List<ObjectState> _objStatesFrom;
        private List<ObjectState> _objStatesTo;
        private OrgUnitKind? _oldOrgUnitKind;
        private OrgUnitKind? _newOrgUnitKind;
        private ItemChangeKind? _itemChangeKind;
        private bool? _fileBodyChangeOnly;
        private bool? _isVersionActualized;
        private List<string> _fileExtensions;

        public Dictionary<string, string> Errors { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Creates empty Params and Activities so both are non-null even when the JSON has no
        /// "params" or "then" key.
        /// </summary>
        public AutomationDefinition()
        {
            Params = new Dictionary<string, object>();
            Activities = new List<IAutomationActivity>();
        }

        /// <summary>
        /// The raw value is cached, but the default is applied on every read. When the stored value
        /// equals the enum's zero value, Client is returned instead, so a stored zero reads as
        /// Client.
        /// </summary>
        public TriggerType TriggerType => WithDefaultValue((_triggerType 
                                          ?? (_triggerType = AutomationEntityHelpers
                                              .GetValue<TriggerType>(this, AutomationParams.TriggerType))).Value,
                                                  TriggerType.Client);

        /// <summary>
        /// Once a non-null list is cached, later edits to Params are not seen. Callers get the
        /// cached list itself, so changes made to it last for the life of this object.
        /// </summary>
        public List<string> SourceTypes => _sourceTypes 
                                           ?? (_sourceTypes = AutomationEntityHelpers
                                               .GetCollectionOf<string>(this, AutomationParams.SourceTypes));

        public List<string> AttributeNames => _attributeNames 
                                              ?? (_attributeNames = AutomationEntityHelpers
                                                  .GetCollectionOf<string>(this, AutomationParams.AttributeNames));

        public List<string> StatesFrom => _statesFrom 
                                          ?? (_statesFrom = AutomationEntityHelpers
                                              .GetCollectionOf<string>(this, AutomationParams.StatesFrom));
        public List<string> StatesTo => _statesTo 
                                        ?? (_statesTo = AutomationEntityHelpers
                                            .GetCollectionOf<string>(this, AutomationParams.StatesTo));

        public List<ObjectState> ObjectStatesFrom => _objStatesFrom
                                                     ?? (_objStatesFrom = AutomationEntityHelpers
                                                         .GetCollectionOf<ObjectState>(this, AutomationParams.ObjectStatesFrom));

        public List<ObjectState> ObjectStatesTo => _objStatesTo 
                                                   ?? (_objStatesTo = AutomationEntityHelpers
                                                       .GetCollectionOf<ObjectState>(this, AutomationParams.ObjectStatesTo));

        /// <summary>
        /// A null result is not cached, so each read of these nullable filters repeats the lookup
        /// until a value is found.
        /// </summary>
        public OrgUnitKind? OldOrgUnitKind => _oldOrgUnitKind ?? (_oldOrgUnitKind =
                                                  AutomationEntityHelpers.GetValue<OrgUnitKind?>(this,
                                                      AutomationParams.OldOrgUnitKind));

        public OrgUnitKind? NewOrgUnitKind => _newOrgUnitKind ?? (_newOrgUnitKind =
                                                  AutomationEntityHelpers.GetValue<OrgUnitKind>(this,
                                                      AutomationParams.NewOrgUnitKind));

        public ItemChangeKind? ItemChangeKind => _itemChangeKind ?? (_itemChangeKind =
                                                     AutomationEntityHelpers.GetValue<ItemChangeKind?>(this,
                                                         AutomationParams.ItemChangeKind));

        public bool? FileBodyChangeOnly => _fileBodyChangeOnly ?? (_fileBodyChangeOnly =
                                               AutomationEntityHelpers.GetValue<bool?>(this,
                                                   AutomationParams.FileBodyChangeOnly));

        public bool? IsVersionActualized => _isVersionActualized ?? (_isVersionActualized =
                                                AutomationEntityHelpers.GetValue<bool?>(this,
                                                    AutomationParams.IsVersionActualized));

        public List<string> FileExtensions => _fileExtensions ?? (_fileExtensions =
                                                  AutomationEntityHelpers.GetCollectionOf<string>(this,
                                                      AutomationParams.FileExtensions));
        [JsonProperty("when", Order = 1)]
        public string Name { get; set; }
        /// <summary>
        /// Values are typed as object, so their runtime types are whatever DictionaryConverter
        /// produced, and the helper lookups above read those values.
        /// </summary>
        [JsonProperty("params", Order = 2)]
        [JsonConverter(typeof(DictionaryConverter))]
        public Dictionary<string, object> Params { get; private set; }
        [JsonProperty("then", Order = 3)]
        public List<IAutomationActivity> Activities { get; private set; }

        /// <summary>
        /// The interface view returns the same list instance, so activities added through either
        /// path are shared.
        /// </summary>
        List<IAutomationActivity> IAutomationDefinition.Activities => Activities;

        public string ScriptName { get; set; }
        /// <summary>
        /// Sets ScriptName and returns this same instance, so the call can be chained after
        /// construction or deserialization.
        /// </summary>
        public AutomationDefinition WithScriptName(string name)
        {
            ScriptName = name;
            return this;
        }

        /// <summary>
        /// Substitutes defaultValue when value equals default(T); for an enum such as TriggerType,
        /// that is its zero member.
        /// </summary>
        private T WithDefaultValue<T>(T value, T defaultValue)
        {
            return value.Equals(default(T)) ? defaultValue : value;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AutomationActivityAdapter : AutomationActivity
    {
        /// <summary>
        /// Completes at once without touching the modifier, backend or context, so running this
        /// activity has no effect.
        /// </summary>
        public override Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            return Task.CompletedTask;
        }
    }
}

/*
 * Sets an org-unit attribute on each target object from one of two sources: the initiating
 * person's main position, or the int array of another attribute. The chosen source provider is
 * wrapped in a ChangeListProvider. That provider merges the source values with the attribute's
 * current value by replacing, appending or removing, according to the configured change-list kind.
 * Each target object then gets the result written back as an array. Unsupported source or
 * change-list kinds throw NotSupportedException.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetOrgUnitAttributeValue : AutomationActivity
    {
        /// <summary>
        /// Produces org-unit ids for one object; providers are composed, so one provider's output
        /// feeds the next.
        /// </summary>
        private interface IOrgUnitValueProvider
        {
            IEnumerable<int> GetValue(INObject obj);
        }

        private class CurrentUserPositionProvider : IOrgUnitValueProvider
        {
            private readonly IEnumerable<int> _positions;

            public CurrentUserPositionProvider(IAutomationEventContext context)
            {
                // The position is read once at construction, and the same single-element sequence
                // is returned for every object.
                _positions = new[] { context.InitiatingPerson.MainPosition() };
            }

            public IEnumerable<int> GetValue(INObject obj)
            {
                return _positions;
            }
        }

        private class AttributeCopyProvider : IOrgUnitValueProvider
        {
            private readonly string _sourceAttributeName;
            private readonly string _targetAttribute;

            public AttributeCopyProvider(string sourceAttributeName, string targetAttribute)
            {
                _sourceAttributeName = sourceAttributeName;
                _targetAttribute = targetAttribute;
            }

            public IEnumerable<int> GetValue(INObject obj)
            {
                // A missing source attribute or a null array yields an empty sequence.
                IEnumerable<int> result = obj.Attributes.TryGetValue(_sourceAttributeName, out var sourceAttr) && sourceAttr.ArrayIntValue != null
                    ? sourceAttr.ArrayIntValue
                    : Enumerable.Empty<int>();

                // RunAsync passes the real attribute name here only for Add, so only then are
                // existing ids filtered out. E.g. source {1, 2, 3} and current {2} gives {1, 3},
                // which Add then appends to make {2, 1, 3}.
                if (obj.Attributes.TryGetValue(_targetAttribute, out var targetAttr) && targetAttr.ArrayIntValue != null)
                {
                    result = result.Except(targetAttr.ArrayIntValue);
                }
                
                return result;
            }
        }
        
        private class ChangeListProvider : IOrgUnitValueProvider
        {
            private readonly string _attributeName;
            private readonly IOrgUnitValueProvider _newValueProvider;
            private readonly ChangeListKind _changeListKind;

            public ChangeListProvider(string attributeName, IOrgUnitValueProvider newValueProvider, ChangeListKind changeListKind)
            {
                _attributeName = attributeName;
                _newValueProvider = newValueProvider;
                _changeListKind = changeListKind;
            }

            public IEnumerable<int> GetValue(INObject obj)
            {
                var result = new List<int>();

                switch (_changeListKind)
                {
                    // Replace ignores the current value and uses only the provider's ids.
                    case ChangeListKind.Replace:
                        result.AddRange(_newValueProvider.GetValue(obj));
                        break;
                    case ChangeListKind.Add:
                        // Current ids come first, then the provider's; the list is not
                        // deduplicated here.
                        result.AddRange(GetOgrUnitAttrValue(obj, _attributeName));
                        result.AddRange(_newValueProvider.GetValue(obj));
                        break;
                    case ChangeListKind.Remove:
                        result.AddRange(GetOgrUnitAttrValue(obj, _attributeName));
                        // List.Remove drops only the first occurrence of each id; e.g. current {5,
                        // 7, 5} minus {5} leaves {7, 5}.
                        foreach (var p in _newValueProvider.GetValue(obj))
                        {
                            result.Remove(p);
                        }
                        break;
                    default:
                        throw new NotSupportedException($"{_changeListKind} is not supported");
                }

                return result;
            }

            private IEnumerable<int> GetOgrUnitAttrValue(INObject obj, string attributeName)
            {
                return obj.Attributes.TryGetValue(attributeName, out var value) && value.ArrayIntValue != null
                    ? value.ArrayIntValue
                    : Enumerable.Empty<int>();
            }
        }
        
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var attributeName = this.GetValue<string>(AutomationParams.AttributeName);
            var changeListKind = this.GetValue<ChangeListKind>(AutomationParams.ChangeListKind);
            var valueSource = this.GetValue<OrgUnitAttributeValue>(AutomationParams.OrgUnitAttributeValue);

            IOrgUnitValueProvider provider;
            switch (valueSource)
            {
                case OrgUnitAttributeValue.CurrentUser:
                    provider = new CurrentUserPositionProvider(context);
                    break;
                case OrgUnitAttributeValue.AttributeCopy:
                    var sourceAttributeName = this.GetValue<string>(AutomationParams.SourceAttributeName);
                    // For kinds other than Add, the target name passed is empty, so no existing
                    // ids are excluded from the copied values.
                    provider = new AttributeCopyProvider(sourceAttributeName, changeListKind == ChangeListKind.Add ? attributeName : string.Empty);
                    break;
                default:
                    throw new NotSupportedException($"{valueSource} is not supported");                                            
            }
            // The wrapper is applied for every source kind, so the change-list kind always decides
            // how the values combine.
            provider = new ChangeListProvider(attributeName, provider, changeListKind);

            // Parameters are read and providers built before this check, so an unsupported kind
            // throws even when no attribute name is configured.
            if (!string.IsNullOrEmpty(attributeName))
            {
                var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);

                foreach (var obj in objectsToExecute)
                {
                    // GetValue runs once per object, and ToArray materialises the lazy Except
                    // sequence before the attribute is written.
                    modifier.EditObject(obj).SetAttribute(attributeName, provider.GetValue(obj).ToArray());
                }
            }
        }
    }
}

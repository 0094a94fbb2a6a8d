/*
 * Turns attribute configuration strings into plugin-facing objects, covering numerator
 * declarations and reference book, element book and user state configurations, and formats
 * attribute and numerator templates. Each TryParse method wraps the core parser in a catch-all, so
 * a failure returns false and never throws. On failure the out parameter still holds an empty
 * plugin object or list rather than null. The repository passed to the constructor is the only
 * state kept, and only the numerator preview and keyword-filling methods use it. Dispose releases
 * nothing, and the repository is left to its owner.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Numerator;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Numerators;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Numerators;
using Welletec.Pilot.DataModifier.Numerators.AttributeKeyProviders;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.PluginObjects.SingleDomainObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.DataModifier
{
    public class AttributeFormatParser: IAttributeFormatParser
    {
        private readonly IProjectionsRepository _repository;
        public AttributeFormatParser(IProjectionsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The declaration is parsed twice. First it is deserialized into a description list, and
        /// then that list's string form is parsed into individual declarations. The list-wide
        /// DeferredRegistration flag is copied onto every resulting info.
        /// </summary>
        public bool TryParseNumeratorDeclaration(string declaration, out IEnumerable<INumeratorInfo> numeratorInfo)
        {
            try
            {
                var counterDescriptions = NumeratorDeclarationListSerializer.Deserialize(declaration);
                var numeratorDeclarations = NumeratorDeclaration.Parse(counterDescriptions.DescriptionsAsString());
                
                // ToList runs the projection inside the try block, so any error in it is caught
                // here and not later when the caller enumerates.
                numeratorInfo = numeratorDeclarations.Select(x => new PluginNumeratorInfo
                {
                    Configuration = x.Configuration,
                    DisplayName = x.DisplayName,
                    IsDeferredRegistration = counterDescriptions.DeferredRegistration
                }).ToList();
                return true;
            }
            catch (Exception)
            {
                // Failure yields an empty list, so callers can enumerate the out value without a
                // null check.
                numeratorInfo = new List<INumeratorInfo>();
                return false;
            }
        }
        
        public bool TryParseReferenceBookConfiguration(string configuration, out IReferenceBookConfiguration referenceBookConfiguration)
        {
            try
            {
                var configurationObj = ReferenceBookConfiguration.Parse(configuration);
                // A null parse result counts as failure and gets the same empty object as an
                // exception.
                if (configurationObj == null)
                {
                    referenceBookConfiguration = new PluginReferenceBookConfiguration();
                    return false;
                }
                // EditorType and Kind are cast from the core enums to the SDK enums by underlying
                // value. Both enum sets therefore have to keep matching numbers.
                var result = new PluginReferenceBookConfiguration()
                {
                    Source = configurationObj.Source,
                    ElementsTypes = configurationObj.ElementsTypes.ToList(),
                    IsEditable = configurationObj.IsEditable,
                    CreateLink = configurationObj.CreateLink,
                    StringFormat = configurationObj.StringFormat,
                    EditorType = (SDK.Data.RefBookEditorType)configurationObj.EditorType,
                    Kind = (SDK.Data.RefBookKind)configurationObj.Kind,
                    Values = configurationObj.Values,
                    AllowMultiSelect = configurationObj.AllowMultiSelect
                };
                referenceBookConfiguration = result;
                return true;
            }
            catch (Exception)
            {
                referenceBookConfiguration = new PluginReferenceBookConfiguration();
                return false;
            }
        }

        /// <summary>
        /// A configuration without a Description section is treated as unparseable. A null result
        /// from Parse makes the Description access throw, and the catch block turns that into
        /// false.
        /// </summary>
        public bool TryParseElementBookConfiguration(string configuration, out IElementBookConfiguration elementBookConfiguration)
        {
            try
            {
                var configurationObj = ElementBookConfiguration.Parse(configuration);
                if (configurationObj.Description == null)
                {
                    elementBookConfiguration = new PluginElementBookConfiguration();
                    return false;
                }
                var result = new PluginElementBookConfiguration
                {
                    Description = new PluginElementBookDescription()
                    {
                        Source = configurationObj.Description.Source,
                        ElementsTypes = configurationObj.Description.ElementsTypes.ToList(),
                        AllowMultiSelect = configurationObj.Description.AllowMultiSelect,
                        StringFormat = configurationObj.Description.StringFormat,
                        ShowInListView = configurationObj.Description.ShowInListView,
                        EnablePopupCommands = configurationObj.Description.EnablePopupCommands,
                        CreateLink = configurationObj.Description.CreateLink,
                        AutoFill = configurationObj.Description.AutoFill
                    }
                };
                // The same raw string is parsed again, this time for the auto-fill section. If
                // that returns null, result.AutoFill keeps its default, while Description.AutoFill
                // above is still copied separately.
                var autoFillObj = ElementBookAutoFill.Parse(configuration);
                if (autoFillObj != null)
                {
                    result.AutoFill = new PluginElementBookAutoFill()
                    {
                        ParentTypeNames = autoFillObj.ParentTypeNames.ToList(),
                        ValueSource = autoFillObj.ValueSource,
                        TriggerType = autoFillObj.TriggerType
                    };
                }
                elementBookConfiguration = result;
                return true;
            }
            catch (Exception)
            {
                elementBookConfiguration = new PluginElementBookConfiguration();
                return false;
            }
        }

        public bool TryParseUserStateConfiguration(string configuration, out IUserStateConfiguration userStateConfiguration)
        {
            try
            {
                // Only StateMachineId is carried into the plugin object, and a null parse result
                // is reported as failure.
                var configurationObj = UserStateConfiguration.Parse(configuration);
                if (configurationObj == null)
                {
                    userStateConfiguration = new PluginUserStateConfiguration();
                    return false;
                }

                var result = new PluginUserStateConfiguration()
                {
                    StateMachineId = configurationObj.StateMachineId
                };
                userStateConfiguration = result;
                return true;
            }
            catch (Exception)
            {
                userStateConfiguration = new PluginUserStateConfiguration();
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh formatter on each call. It hands the aggregator three keyword providers
        /// in a fixed order: current date, attribute keywords read through the repository's backend
        /// and sync object loader (with the async provider wrapped by AsSync), and UnknownProvider
        /// last.
        /// </summary>
        public string PreviewNumeratorFormat(string configuration, Dictionary<string, string> values)
        {
            var backend = _repository.AsBackend();
            var objectLoader = _repository.AsSyncObjectLoader();
            var numeratorKeywordProvider = new Formatter<INObject>(
                new NumeratorKeywordProviderAggregator<INObject>(new INumeratorKeywordProvider<INObject>[]
                {
                    new CurrentDateProvider(false),
                    new AsyncAttributeKeywordProvider(backend, objectLoader, NullObjectVisitor.Instance).AsSync(),
                    new UnknownProvider(null)
                }), null, null);
            // SubstituteEmptyValues is set only on this throwaway formatter, so the setting does
            // not leak to other callers.
            numeratorKeywordProvider.SubstituteEmptyValues = true;
            return numeratorKeywordProvider.Format(configuration, values);
        }

        public string FillNumeratorFormatKeywords(string selectedNumeratorAttrValue, Dictionary<string, object> values, int typeId)
        {
            // The raw attribute string goes into a DValue through StrValue and is read back with
            // the explicit string conversion. That is the form FillAttributeKeywords accepts.
            var dValue = (string)new DValue() { StrValue = selectedNumeratorAttrValue };
            // Each value is wrapped as DValue.Value under its original key. The type id and
            // repository are passed through for the converter to resolve keywords.
            return NumeratorFormatConverter.FillAttributeKeywords(dValue, values.ToDictionary(k => k.Key, v => new DValue() { Value = v.Value }), typeId, _repository);
        }
        
        public string AttributesFormat(string format, Dictionary<string, object> attributes)
        {
            // Values are converted with DValue.GetDValue before calling the string Format
            // extension with true as its second argument. A duplicate key cannot occur, because
            // the input is already a dictionary.
            return format.Format(attributes.ToDictionary(x => x.Key, x => DValue.GetDValue(x.Value)), true);
        }

        public string GetAttributeFormat(string configuration)
        {
            return AttributeConfiguration.GetFormat(configuration);
        }

        public string GetAttributeFormatCulture(string configuration)
        {
            return AttributeConfiguration.GetCulture(configuration);
        }

        /// <summary>
        /// Exposes the core NumeratorDescription.Deferred marker to plugins.
        /// </summary>
        public string DeferredNumeratorAttributeValuePrefix => NumeratorDescription.Deferred;

        public void Dispose()
        {
        }
    }
}

/*
 * Converts automation definitions and scripts to and from JSON with Newtonsoft.Json. One list of
 * converters is built in the constructor: activities, scripts and argument templates. That list is
 * attached to fresh serializer settings on every call. Every public method catches all exceptions
 * and logs them through the injected logger, or the no-op adapter if none was given, then returns
 * null. Callers therefore get null both for blank input and for a failure.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.AutomationScripts.Activities;
using Newtonsoft.Json;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationScriptConverter : IAutomationScriptConverter
    {
        private readonly IAutomationLogger _logger;
        /// <summary>
        /// Shared by every settings object GetSettings creates. Adding a converter here affects all
        /// five public methods at once.
        /// </summary>
        private readonly IList<Newtonsoft.Json.JsonConverter> _converters;

        /// <summary>
        /// The activity converter receives the IAutomationActivity interface type, the external
        /// activity types and the SDK instances. It is built once per converter object.
        /// </summary>
        public AutomationScriptConverter(Type[] externalActivityTypes, IExtensionActivity[] sdkActivityInstances, IAutomationLogger logger = null)
        {
            var converters = new List<Newtonsoft.Json.JsonConverter>
            {
                new AutomationActivityConverter(typeof(IAutomationActivity),externalActivityTypes, sdkActivityInstances),
                new AutomationScriptJsonConverter(),
                new ArgumentTemplateConverter()
            };

            _converters = converters;
            _logger = logger ?? new AutomationLoggerAdapter();
        }

        public AutomationDefinition DeserializeDefinition(string json, Formatting formatting = Formatting.Indented)
        {
            // Blank or whitespace-only input returns null without logging anything.
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                return JsonConvert.DeserializeObject<AutomationDefinition>(json, GetSettings(formatting));
            }
            catch (Exception e)
            {
                // The full input JSON goes into the error log along with the exception message, so
                // large inputs produce large log entries.
                _logger.Error(() => AutomationLoggerMessages.GetAutomationCannotBeParsedLogMessage(json, e.Message));
            }
            
            return null;
        }

        public AutomationDefinition[] DeserializeDefinitions(string json, Formatting formatting = Formatting.Indented)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                // The same error handling as DeserializeDefinition, but for an array. Any failure
                // loses the whole array, not just the bad element.
                return JsonConvert.DeserializeObject<AutomationDefinition[]>(json, GetSettings(formatting));
            }
            catch (Exception e)
            {
                _logger.Error(() => AutomationLoggerMessages.GetAutomationCannotBeParsedLogMessage(json, e.Message));
            }
            
            return null;
        }

        public AutomationScript[] DeserializeScripts(string json, Formatting formatting = Formatting.Indented)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            
            try
            {
                return JsonConvert.DeserializeObject<AutomationScript[]>(json, GetSettings(formatting));
            }
            catch (Exception e)
            {
                _logger.Error(() => AutomationLoggerMessages.GetAutomationCannotBeParsedLogMessage(json, e.Message));
            }

            return null;
        }

        public string SerializeDefinitions(IAutomationDefinition[] definitions, Formatting formatting = Formatting.Indented)
        {
            try
            {
                // Returns null instead of throwing. The failure log lists the definition names.
                return JsonConvert.SerializeObject(definitions, GetSettings(formatting));
            }
            catch (Exception e)
            {
                _logger.Error(() => AutomationLoggerMessages.GetCannotBeParsedLogMessage(definitions, e.Message));
            }

            return null;
        }

        public string SerializeScripts(AutomationScript[] scripts, Formatting formatting = Formatting.Indented)
        {
            try
            {
                return JsonConvert.SerializeObject(scripts, GetSettings(formatting));
            }
            catch (Exception e)
            {
                _logger.Error(() => AutomationLoggerMessages.GetCannotBeParsedLogMessage(scripts, e.Message));
            }

            return null;
        }

        /// <summary>
        /// TypeNameHandling.None means no $type metadata is written or read, so choosing a concrete
        /// type is left to the registered converters.
        /// </summary>
        private JsonSerializerSettings GetSettings(Formatting formatting)
        {
            return new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.None,
                Formatting = formatting,
                Converters = _converters
            };
        }
    }
}

/*
 * Builds the log text for automation triggers and activities. Most members are extension methods
 * that fill fixed format templates from a definition's or activity's name, script name, params or
 * errors. ObjectToString is the shared formatter for parameter values. It renders nulls and lists
 * in a readable compact form and is also used by NotMetCondition, which trigger CheckCompliance
 * overrides call when a condition fails.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationLoggerMessages
    {
        /// <summary>
        /// In the trigger templates, {0} is the trigger name and {1} is either the script name or a
        /// parameter or message text, depending on the template.
        /// </summary>
        private const string TRIGGER_STARTED_MESSAGE = "STARTED '{0}' TRIGGER FROM '{1}' SCRIPT";
        private const string TRIGGER_NOT_STARTED_MESSAGE = "Cannot start the '{0}' trigger with the following params ({1})";
        private const string TRIGGER_ERROR_MESSAGE = "Exception was thrown while executing the '{0}' trigger. Message:\n {1}";
        private const string TRIGGER_ENDED_MESSAGE = "ENDED '{0}' TRIGGER FROM '{1}' SCRIPT";
        
        private const string ACTIVITY_STARTED_MESSAGE = "Started activity - '{0}'({1})";
        private const string ACTIVITY_ERROR_MESSAGE = "Exception was thrown while executing the '{0}' activity. Message:\n {1}";
        /// <summary>
        /// {2} is filled with the simple names of all activity types that were available, so the
        /// log shows what could have matched.
        /// </summary>
        private const string ACTIVITY_MISSED_INFO_MESSAGE = "Cannot find the '{0}' activity declared inside '{1}' script. All accessible activities: '{2}'";

        /// <summary>
        /// Used for every failed compliance check: the parameter label, then the expected value,
        /// then the actual value, each passed through ObjectToString.
        /// </summary>
        private const string NOT_MATCHED_THE_CONDITION_MESSAGE = "Failed to evaluate '{0}' parameter, expected='{1}', but was='{2}'";

        private const string AUTOMATION_ITEM_CANNOT_BE_PARSER_MESSAGE = "'{0}'\n cannot be parsed because of error\n '{1}'";
        private const string SCRIPTS_CANNOT_BE_SAVED_MESSAGE = "'{0}' scripts cannot be serialized because of error\n '{1}'";
        private const string TRIGGERS_CANNOT_BE_SAVED_MESSAGE = "'{0}' triggers cannot be serialized because of error\n '{1}'";
        private const string ACTIVITIES_CANNOT_BE_SAVED_MESSAGE = "'{0}' activities cannot be serialized because of error\n '{1}'";

        public static string GetStartedLogMessage(this IAutomationDefinition definition)
        {
            return string.Format(TRIGGER_STARTED_MESSAGE, definition.Name, definition.ScriptName);
        }

        /// <summary>
        /// Lists each param as key='value'. Example: params a=1 and b=[x,y] give "Started activity
        /// - 'Name'(a='1', b='x,y')".
        /// </summary>
        public static string GetStartedLogMessage(this IAutomationActivity activity)
        {
            return string.Format(ACTIVITY_STARTED_MESSAGE, activity.Name, 
                string.Join(", ",activity.Params.Select(x=>x.Key + "='" + ObjectToString(x.Value) + "'").ToArray()));
        }

        public static string GetMissedActivityMessage(this IAutomationActivity activity,string scriptName, Type[] externalTypes)
        {
            return string.Format(ACTIVITY_MISSED_INFO_MESSAGE, activity.Name, scriptName, string.Join(", ",externalTypes.Select(x=>x.Name).ToArray()));
        }

        public static string GetEndedLogMessage(this IAutomationDefinition definition)
        {
            return string.Format(TRIGGER_ENDED_MESSAGE, definition.Name,definition.ScriptName);
        }

        public static string GetErrorMessage(this IAutomationDefinition definition, string message)
        {
            return string.Format(TRIGGER_ERROR_MESSAGE, definition.Name, message);
        }

        public static string GetErrorMessage(this IAutomationActivity activity, string message)
        {
            return string.Format(ACTIVITY_ERROR_MESSAGE, activity.Name, message);
        }

        /// <summary>
        /// Joins the activity's error values one per line under a fixed heading. An empty Errors
        /// collection leaves only the heading.
        /// </summary>
        public static string GetParamsErrors(this IAutomationActivity activity)
        {
            return "Some of the activity params can be missed:\n" + string.Join("\n", activity.Errors.Values);
        }

        public static string GetParamsErrors(this IAutomationDefinition definition)
        {
            return "Some of the trigger params can be missed:\n" + string.Join("\n", definition.Errors.Values);
        }

        /// <summary>
        /// Unlike the activity variant, values here are not wrapped in quotes. Example: "Cannot
        /// start the 'T' trigger with the following params (sourceTypes=Doc,Folder)".
        /// </summary>
        public static string GetNotStartedLogMessage(this IAutomationDefinition definition)
        {
            return string.Format(TRIGGER_NOT_STARTED_MESSAGE, definition.Name, string.Join(", ",
                definition.Params.Select(x => x.Key + "=" + ObjectToString(x.Value)).ToArray()));
        }

        public static string NotMetCondition(string parameter, object expected, object was)
        {
            return string.Format(NOT_MATCHED_THE_CONDITION_MESSAGE, parameter, ObjectToString(expected), ObjectToString(was));
        }

        /// <summary>
        /// Returns the null placeholder for null. Inputs that are both IList and either generic or
        /// arrays become comma-joined items. Anything else uses its own ToString, so a string or a
        /// non-generic ArrayList is not split into items.
        /// </summary>
        public static string ObjectToString(object input)
        {
            if (input == null)
                return AutomationLoggerConstants.Null;
            var inputType = input.GetType();
          
            if ((inputType.IsGenericType || inputType.IsArray) && input is IList list)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var o in list)
                {
                    // A null element inside the list prints as the null placeholder.
                    sb.Append((o == null ? AutomationLoggerConstants.Null : o.ToString()) + ",");
                }
                // An empty list yields only the EmptyList placeholder, never an empty string.
                if (list.Count == 0)
                {
                    sb.Append(AutomationLoggerConstants.EmptyList);
                    return sb.ToString();
                }
                // Drops the trailing comma the loop leaves. Example: [1, null] builds "1,<Null>,"
                // and returns "1,<Null>".
                return sb.ToString(0, sb.Length > 0 ? sb.Length - 1 : 0);
            }

            return input.ToString();
        }

        public static string GetAutomationCannotBeParsedLogMessage(string activity, string error)
        {
            return string.Format(AUTOMATION_ITEM_CANNOT_BE_PARSER_MESSAGE, activity, error);
        }

        /// <summary>
        /// The array overloads of GetCannotBeParsedLogMessage are used by AutomationScriptConverter
        /// when serialization fails. They list the comma-joined names followed by the error text.
        /// </summary>
        public static string GetCannotBeParsedLogMessage(this IAutomationActivity[] activities, string error)
        {
            return string.Format(ACTIVITIES_CANNOT_BE_SAVED_MESSAGE, string.Join(",",activities.Select(x=>x.Name).ToArray()), error);
        }

        public static string GetCannotBeParsedLogMessage(this IAutomationDefinition[] definitions, string error)
        {
            return string.Format(TRIGGERS_CANNOT_BE_SAVED_MESSAGE, string.Join(",",definitions.Select(x=>x.Name).ToArray()), error);
        }

        public static string GetCannotBeParsedLogMessage(this AutomationScript[] scripts, string error)
        {
            return string.Format(SCRIPTS_CANNOT_BE_SAVED_MESSAGE, string.Join(",",scripts.Select(x=>x.Name).ToArray()), error);
        }
    }
}

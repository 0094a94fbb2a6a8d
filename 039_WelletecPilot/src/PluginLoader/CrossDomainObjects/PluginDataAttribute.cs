/*
 * Describes an attribute to plugins and is passed by reference across application domains.
 * Configuration2 holds the raw stored value, and Configuration is derived from it. For Card
 * attributes the raw value is XML, and Configuration returns only its StateMachineId value through
 * GetStateMachineId. For every other attribute type it returns the raw value unchanged.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataAttribute : MarshalByRefObject, IAttribute
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public bool IsObligatory { get; set; }

        public int DisplaySortOrder { get; set; }

        public bool ShowInObjectsExplorer { get; set; }

        public bool IsService { get; set; }

        public bool JoinWithPrevious { get; set; }

        /// <summary>
        /// Has no storage of its own and always mirrors JoinWithPrevious.
        /// </summary>
        public bool InGroup
        {
            get { return JoinWithPrevious; }
        }

        // Для типа атрибута State (указывает GUID состояния),
        // для типа карточка – XML вида <card1 StateMachineId="e7617c52-16ae-42b4-841d-2cb219f70cce" FormName="card1" />
        public string Configuration
        {
            get
            {
                if (Type == AttributeType.Card)
                    return GetStateMachineId(Configuration2);

                return Configuration2;
            }
        }

        public string Configuration2 { get; set; }
        public int DisplayHeight { get; set; }
        public AttributeType Type { get; set; }

        public bool IsUnique { get; set; }

        public AttributeUniquenessType UniquenessType { get; set; }

        public string[] EditableForPositionsSource { get; set; }

        public bool Obligatory { get; set; }

        public string GroupTitle { get; set; }

        private string GetStateMachineId(string configuration)
        {
            try
            {
                // Parses the root element and takes its first attribute named StateMachineId,
                // compared case-insensitively, so stateMachineId also matches. For example, an
                // element with StateMachineId="X" FormName="card1" yields X.
                return XElement.Parse(configuration).Attributes()
                    .FirstOrDefault(a => a.Name.ToString()
                        .Equals("StateMachineId", StringComparison.InvariantCultureIgnoreCase)).Value;
            }
            catch (Exception)
            {
                // Every failure returns the raw configuration instead: null or malformed XML, or
                // no matching attribute so that .Value is read on null.
                return configuration;
            }
        }
    }
}

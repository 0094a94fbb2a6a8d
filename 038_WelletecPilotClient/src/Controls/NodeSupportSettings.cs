/*
 * Keeps a list of node identifiers under a unique name through the current settings serializer.
 * Restore creates the instance and has the serializer restore it. Save replaces the list and hands
 * the object back.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Controls
{
    internal class NodeSupportSettings : ISupportSettingsSerialization
    {
        public string UniqueName { get; private set; }

        [SerializableSetting(StoreKind.Server, false, 0, Version = 1)]
        public List<Guid> Nodes
        {
            get { return _nodes; }
            set { _nodes = value; }
        }

        private List<Guid> _nodes = new List<Guid>();

        /// <summary>
        /// Private so that every instance comes from Restore, which sets UniqueName before
        /// restoring.
        /// </summary>
        private NodeSupportSettings()
        {
        }

        public static NodeSupportSettings Restore(string uniqueName)
        {
            var settings = new NodeSupportSettings { UniqueName = uniqueName };
            SettingsSerializer.Current.Restore(settings);
            return settings;
        }

        public void Save(List<Guid> nodes)
        {
            // Stores the caller's list reference itself, not a copy.
            _nodes = nodes;
            SettingsSerializer.Current.Save(this);
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
    }
}

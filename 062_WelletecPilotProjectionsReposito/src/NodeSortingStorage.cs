/*
 * Stores node sort states in a list that the settings serializer restores on construction and
 * saves after each change. SetNodeSortState keeps one state per node id. The settings name is
 * built from the escaped server string, so each server keeps its own states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class NodeSortingStorage : INodeSortingStorage, ISupportSettingsSerialization
    {

        private readonly string _server;
        private List<NodeSortStateS> _sortedNodes = new List<NodeSortStateS>();

        public NodeSortingStorage(string server)
        {
            if (string.IsNullOrEmpty(server))
                throw new ArgumentNullException(nameof(server));
            _server = Uri.EscapeUriString(server);

            // Restore runs after _server is set because UniqueName, which names the stored
            // settings, depends on it.
            SettingsSerializer.Current.Restore(this);
        }

        [SerializableSetting]
        public List<NodeSortStateS> SaveSortedNodes
        {
            get { return _sortedNodes; }
            set { _sortedNodes = value; }
        }

        public void SetNodeSortState(NodeSortStateS state)
        {
            // An existing state for the id is replaced by removing it and appending the new one,
            // so the latest change sits at the end.
            NodeSortStateS sortNodeState = _sortedNodes.FirstOrDefault(s => s.Id == state.Id);
            if (sortNodeState == null)
            {
                _sortedNodes.Add(state);
            }
            if (sortNodeState != null)
            {
                _sortedNodes.Remove(sortNodeState);
                _sortedNodes.Add(state);
            }
            SettingsSerializer.Current.Save(this);
        }

        public NodeSortStateS GetNodeSortState(Guid id)
        {
            return _sortedNodes.FirstOrDefault(sortedNode => sortedNode.Id == id);
        }

        public string UniqueName => $"{_server} Node Sorting State";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}

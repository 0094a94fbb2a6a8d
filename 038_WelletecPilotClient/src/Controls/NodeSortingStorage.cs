/*
 * Persists the last sort state of each node as a user setting named after the server. The
 * constructor restores the saved list, and each SetNodeSortState replaces any entry with the same
 * id and saves the whole list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Controls
{
    internal class NodeSortingStorage : INodeSortingStorage, ISupportSettingsSerialization
    {
        private readonly string _server;
        private List<NodeSortStateS> _sortedNodes = new List<NodeSortStateS>();

        public NodeSortingStorage(string server)
        {
            if (string.IsNullOrEmpty(server)) { throw new ArgumentNullException("server"); }
            // The escaped server string becomes part of UniqueName, which keeps the settings of
            // different servers apart.
            _server = Uri.EscapeUriString(server);

            SettingsSerializer.Current.Restore(this);
        }

        [SerializableSetting(StoreKind.User)]
        public List<NodeSortStateS> SaveSortedNodes
        {
            get { return _sortedNodes; } 
            set { _sortedNodes = value; }
        }

        public void SetNodeSortState(NodeSortStateS state)
        {
            var equalsState =
              _sortedNodes.FirstOrDefault(s => s.Id == state.Id);

            if (equalsState == null)
            {
                _sortedNodes.Add(state);    
            }

            if (equalsState != null)
            {
                // The old entry is removed and the new one appended, so the most recently sorted
                // node ends up last and, as long as the list began without duplicates, each id
                // appears once.
                _sortedNodes.Remove(equalsState);
                _sortedNodes.Add(state);
            }

            SettingsSerializer.Current.Save(this);
        }

        public NodeSortStateS GetNodeSortState(Guid id)
        {
            return _sortedNodes.FirstOrDefault(sortedNode => sortedNode.Id == id);
        }

        public string UniqueName
        {
            get { return $"{_server} Node Sorting State"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}

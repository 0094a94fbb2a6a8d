/*
 * Filters organisation-structure tree nodes by a text query: a node passes only when it contains
 * every space-separated word of the filter.
 */
using System;
using System.Windows.Markup;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.SharingSettings
{
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedMember.Global
    class OrgStructureFilterRule : MarkupExtension, IFilterRule
    {
        private string[] _words;
        private string _filter;

        /// <summary>
        /// Returns itself, so the rule can be declared directly as a XAML markup extension.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            // The split words are cached and rebuilt only when the filter string changes, because
            // the same filter is checked against many nodes.
            if (_filter != filter)
            {
                _words = filter.Split(new [] {' '}, StringSplitOptions.RemoveEmptyEntries);
                _filter = filter;
            }

            // Every object passed in must be an OrgStructureNodeViewModel. A filter made only of
            // spaces gives no words, so every node matches it.
            var node = (OrgStructureNodeViewModel)obj;
            foreach (var word in _words)
            {
                if (!node.ContainsText(word))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
